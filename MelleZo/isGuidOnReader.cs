/*
 * Reports whether a file's GUID, compared ignoring case, appears in the list that
 * FCPControler.getFileListResult returns. It scans in order and stops at the first match.
 */
using System.Collections.Generic;


namespace MelleZo
{
    class isGuidOnReader
    {
        private static isGuidOnReader _instance = new isGuidOnReader();

        public static isGuidOnReader getInstance()
        {
            if (_instance == null)
            {
                _instance = new isGuidOnReader();
            }
            return _instance;
        }

        public bool isGuid(InterialFile file)
        {
            List<InterialFile> readerFiles = FCPControler.getInstance().getFileListResult();

            for (int i = 0; i < readerFiles.Count; i++)
            {
                if (string.Compare(readerFiles[i].getGuid(), file.getGuid(), true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
