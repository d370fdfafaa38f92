using System.Collections.Generic;


namespace MelleZo
{
    /// <summary>
    /// Checks whether a file's guid appears in the latest file list reported by the device
    /// controller, ignoring case.
    /// </summary>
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
            List<InterialFile> tempfile = FCPControler.getInstance().getFileListResult();

            for (int iii = 0; iii < tempfile.Count; iii++)
            {
                if (string.Compare(tempfile[iii].getGuid(), file.getGuid(), true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
