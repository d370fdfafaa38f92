/*
 * Copies chosen files into a folder picked with the WinForms folder browser, keeping each file's
 * name. The singleton keeps the last used folder in selectedpath, so the next browse starts there.
 */
using System.Windows;
using Microsoft.Win32;
using System.Collections.Generic;

namespace MelleZo
{
    class SaveFileDialog : MainWindow
    {
        /// <summary>
        /// Updated only inside the loop, so a call with an empty list leaves the remembered folder
        /// unchanged.
        /// </summary>
        string selectedpath { get; set; }

        //singleton
        private static SaveFileDialog _instance = new SaveFileDialog();

        public static SaveFileDialog getInstance()
        {
            if (_instance == null)
            {
                _instance = new SaveFileDialog();
            }

            return _instance;

        }

        public void Save(List<InterialFile> selecteditemslist)
        {

            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = selectedpath;

            dlg.Description = "Select folder where you want save selected files.\n";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (InterialFile ifile in selecteditemslist)
                {

                    try
                    {
                        // saveFile does not overwrite, so a same-named file already in the folder
                        // keeps its content.
                        FileManager.getInstance().saveFile(ifile, dlg.SelectedPath + "\\" + ifile.Name);
                        selectedpath = dlg.SelectedPath;
                    }
                    catch
                    {

                    }
                }

                    
            }
        }

        
    }

}
