/*
 * Deletes a selection of files, either locally or through FCPControler depending on the column. It
 * also remembers how many were requested, so RemoveDialog can tell when every result has arrived.
 */
using System.Collections.Generic;

namespace MelleZo
{
    class RemoveFilesOperation
    {

        private int allfilestodeletecount;


        
        //singleton
        private static RemoveFilesOperation _instance = new RemoveFilesOperation();

        public static RemoveFilesOperation getInstance()
        {
            if (_instance == null)
            {
                _instance = new RemoveFilesOperation();
            }
            return _instance;
        }

        public int TotalFilestoDelete()
        {
            return allfilestodeletecount;
        }

        public void RemoveFiles(List<InterialFile> selectedlist, int currentcolumn)
        {

            // The total is set before any delete starts, so results raised during the loop already
            // compare against it. It is set even for a column other than 1 or 2, where nothing is
            // deleted.
            allfilestodeletecount = selectedlist.Count;

            if (currentcolumn == 1)
            {

                foreach (InterialFile ifile in selectedlist)
                {
                    FileManager.getInstance().removeFile(ifile);
                }
            }
            else if (currentcolumn == 2)
            {
                foreach (InterialFile ifile in selectedlist)
                {
                    FCPControler.getInstance().deleteFile(ifile);
                }



            }

                 

        }

    }
}
