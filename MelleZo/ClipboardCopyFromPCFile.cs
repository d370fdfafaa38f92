/*
 * Puts copies of the chosen local files on the Windows clipboard as a file-drop list so they can
 * be pasted in Explorer. FileManager first writes each file out to a temporary file, and the
 * clipboard gets those temporary paths, not the stored ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelleZo
{
    class ClipboardCopyFromPCFile
    {
        static ClipboardCopyFromPCFile _instance = new ClipboardCopyFromPCFile();
        public static ClipboardCopyFromPCFile getInstance()
        {
            if (_instance == null)
            {
                _instance = new ClipboardCopyFromPCFile();
            }
            return _instance;
        }

        public void Copy(List<InterialFile> selectedlist)
        {
            List<string> paths = new List<string>();
            // Only selected entries that FileManager's local list also holds are copied, and they
            // keep the local list's order. Matching goes through Contains, so it follows
            // InterialFile's equality.
            List<InterialFile> targetlist = FileManager.getInstance().getLocalList().FindAll(elem => selectedlist.Contains(elem));
            
            foreach (InterialFile elem in targetlist)
            {
                string temppath = FileManager.getInstance().createTmpFile(elem); // return path of temp file
                
                paths.Add(temppath);
            }
            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetData(DataFormats.FileDrop, paths.ToArray());
           
            //DataFormats.FileDrop :list of file name that are draged

        }
    }
}
