using System;
using System.IO;

namespace MelleZo
{
    class TmpDirClear
    {
        /// <summary>
        /// Deletes only files, not subfolders. A file that cannot be deleted is skipped so the rest
        /// are still removed.
        /// </summary>
        public static void Clear()
        {
            string[] ss = Directory.GetFiles(PathManager.tmpFile(""));
            foreach (string s in ss)
            {
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }
                try
                {
                    File.Delete(s);
                }
                catch (Exception e) { }
            }
        }
    }
}
