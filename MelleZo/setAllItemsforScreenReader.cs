/*
 * Sets the screen-reader name of every row in a ListView to a spoken description of the matching
 * file, with or without a leading "Selected ". For column 1 the files come from FileManager's
 * local list, and for column 2 from FCPControler's result list; any other column value changes
 * nothing. Rows are matched by position, so the list must be in the same order as the ListView's
 * items.
 */
using FCPLibrary;
using System;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Controls;

namespace MelleZo
{
    class setAllItemsforScreenReader
    {
        private static setAllItemsforScreenReader _instance = new setAllItemsforScreenReader();
        public static setAllItemsforScreenReader getInstance()
        {
            if (_instance == null)
            {
                _instance = new setAllItemsforScreenReader();
            }
            return _instance;
        }
        public void SetAlltSelected(ListView listview, int currentcolumn)
        {
            if(currentcolumn == 1)
            {
                int number = 0;
                // number is the row index that moves along with the enumeration; it still advances
                // when labelling a row fails.
                foreach(InterialFile file in FileManager.getInstance().getLocalList())
                {
                    try
                    {
                        // ContainerFromIndex returns null for a row that has no generated
                        // container yet; that row stays unlabelled and the next is taken.
                        ListViewItem currentditem = listview.ItemContainerGenerator.ContainerFromIndex(number) as ListViewItem;
                        // Dots in the name and extension become spaces, and size and date follow
                        // with no separator; for example, name "report.v2" with extension ".txt"
                        // gives "Selected report v2 txt" followed by the size and date text.
                        String hearstring = "Selected " + file.Name.Replace(".", " ") + file.Extension.Replace(".", " ") + file.FileSize + file.ModificationDate;
                        // Any exception for this row, such as from a null container or null file
                        // fields, is discarded so the remaining rows still get labels.
                        AutomationProperties.SetName(currentditem, hearstring);
                    }
                    catch
                    {

                    }
                    number++;
                }
            }
            if(currentcolumn == 2)
            {
                int number = 0;
                // Same labelling as column 1, but over FCPControler's current file result list.
                foreach (InterialFile file in FCPControler.getInstance().getFileListResult())
                {
                    try
                    {
                        ListViewItem currentditem = listview.ItemContainerGenerator.ContainerFromIndex(number) as ListViewItem;
                        String hearstring = "Selected " + file.Name.Replace(".", " ") + file.Extension.Replace(".", " ") + file.FileSize + file.ModificationDate;
                        AutomationProperties.SetName(currentditem, hearstring);
                    }
                    catch
                    {

                    }
                    number++;
                }

            }
        }
        public void SetAllNotSelected(ListView listview, int currentcolumn)
        {
            if (currentcolumn == 1)
            {
                int number = 0;
                foreach (InterialFile file in FileManager.getInstance().getLocalList())
                {
                    try
                    {
                        ListViewItem currentditem = listview.ItemContainerGenerator.ContainerFromIndex(number) as ListViewItem;
                        // Same text as in SetAlltSelected but without the "Selected " prefix,
                        // which restores the plain description.
                        String hearstring = file.Name.Replace(".", " ") + file.Extension.Replace(".", " ") + file.FileSize + file.ModificationDate;
                        AutomationProperties.SetName(currentditem, hearstring);
                    }
                    catch
                    {

                    }
                    number++;
                }
            }
            if (currentcolumn == 2)
            {
                int number = 0;
                foreach (InterialFile file in FCPControler.getInstance().getFileListResult())
                {
                    try
                    {
                        ListViewItem currentditem = listview.ItemContainerGenerator.ContainerFromIndex(number) as ListViewItem;
                        String hearstring = file.Name.Replace(".", " ") + file.Extension.Replace(".", " ") + file.FileSize + file.ModificationDate;
                        AutomationProperties.SetName(currentditem, hearstring);
                    }
                    catch
                    {

                    }
                    number++;
                }

            }

        }
    }
}
