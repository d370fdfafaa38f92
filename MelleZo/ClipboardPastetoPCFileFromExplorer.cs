/*
 * Imports files pasted from Explorer. When the clipboard holds a file-drop list, each path is
 * checked in turn and is either rejected, handed to a name-clash dialog, or added through
 * FileManager with the default translator ID and an empty third argument.
 */
using System;
using System.Windows;

namespace MelleZo
{
    class ClipboardPastetoPCFileFromExplorer
    {
        static ClipboardPastetoPCFileFromExplorer _instance = new ClipboardPastetoPCFileFromExplorer();

        public static ClipboardPastetoPCFileFromExplorer getInstance()
        {
            if (_instance == null)
            {
                _instance = new ClipboardPastetoPCFileFromExplorer();
            }
            return _instance;
        }

        public void Paste()
        {
            IDataObject iData = System.Windows.Clipboard.GetDataObject();
            if (iData.GetDataPresent(DataFormats.FileDrop) == true)
            {
                foreach (string s in (String[])iData.GetData(DataFormats.FileDrop))
                {
                    // The extension must match exactly and is case-sensitive, so "notes.TXT" is
                    // rejected just like "notes.doc". Each rejection shows its own message box,
                    // and the loop then moves on to the next path.
                    if (System.IO.Path.GetExtension(s) != ".txt" && System.IO.Path.GetExtension(s) != ".brf")
                    {
                        System.Windows.MessageBox.Show("File " + s + " have unacceptable file format !" +
                            "\n\nRequest extension is .txt or .brf",
                        "Unacceptable file format", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                    else if (FileManager.getInstance().checkFileNameExist(System.IO.Path.GetFileName(s)))
                    {
                        // The dialog reads the clash details from static fields, so these must be
                        // set before it is created. ShowDialog is modal, so the remaining paths
                        // wait until the dialog closes.
                        FileExist.fullpath = System.IO.Path.GetFullPath(s);
                        FileExist.filename = System.IO.Path.GetFileName(s);
                        FileExist FileExistDialog = new FileExist();
                        FileExistDialog.ShowDialog();
                    }
                    else if (!FileManager.getInstance().checkFileNameExist(System.IO.Path.GetFileName(s)))
                    {
                        FileManager.getInstance().addNewFile(s, TranslationDicManager.DefaultID, "");
                    }
                }
            }
        }
    }
}
