/*
 * Lets the user pick one or more .txt or .brf files and imports each into FileManager's local
 * list. When ShowTranslateModeDialog's GetAlways is true, that dialog is shown once per pick,
 * before any file is handled. A file whose name is already listed, compared ignoring case, opens
 * the FileExist dialog instead of being imported. Every other file is added with
 * TranslationDicManager.DefaultID.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.IO;

namespace MelleZo
{
    /// <summary>
    /// Inherits MainWindow, so each instance, including the eagerly built singleton, is also a
    /// MainWindow object.
    /// </summary>
    class AddtoPCPanelDialog : MainWindow
    {
        //singleton
        private static AddtoPCPanelDialog _instance = new AddtoPCPanelDialog();

        public static AddtoPCPanelDialog getInstance()
        {
            if (_instance == null)
            {
                _instance = new AddtoPCPanelDialog();
            }

            return _instance;

        }

        public void AddtoPC()
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = true;

            dialog.Filter = "Text file (*.txt)|*.txt|File brf (*.brf)|*.brf";
            dialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
               

                if (ShowTranslateModeDialog.getInstance().GetAlways() == true)
                {

                    ShowTranslateModeDialog.getInstance().ShowDialog();
                
                }
                // Files are handled in selection order, and addNewFile lists each one at once. So
                // if two picked files share a name, for example from two folders, the first is
                // imported and the second goes to FileExist.
                foreach (string file in dialog.FileNames)
                {
                    


                    //CheckIfNameExist
                    if (FileManager.getInstance().checkFileNameExist(System.IO.Path.GetFileName(file)))
                    {
                        // The clashing path and name go into FileExist's static fields before the
                        // modal dialog opens, and each clash blocks the loop until its dialog
                        // closes.
                        FileExist.fullpath = System.IO.Path.GetFullPath(file);
                        FileExist.filename = System.IO.Path.GetFileName(file);

                        FileExist fileexist = new FileExist();
                        fileexist.ShowDialog();

       
                        
                    }

                    else if (!FileManager.getInstance().checkFileNameExist(System.IO.Path.GetFileName(file)))
                    {
                        FileManager.getInstance().addNewFile(file, TranslationDicManager.DefaultID);
                    }


                }
            }
        }

        public void AddtoPCwithTransfer()
            {

            }
    }
}
