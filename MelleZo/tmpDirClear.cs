/*
 * Deletes each file directly inside the directory from PathManager.tmpFile("") and leaves
 * subfolders alone; a file that can't be deleted is skipped, while an error listing the directory
 * reaches the caller.
 */
using System;
using System.IO;

namespace MelleZo
{
    class TmpDirClear
    {
        public static void Clear()
        {
            string[] files = Directory.GetFiles(PathManager.tmpFile(""));
            foreach (string file in files)
            {
                if (string.IsNullOrEmpty(file))
                {
                    continue;
                }
                try
                {
                    File.Delete(file);
                }
                catch (Exception e) { }
            }
        }
    }
}
