/*
 * Toggles whether the ListView's selected item is marked in a caller-owned list of items for an
 * operation. A marked item gets a RosyBrown background and an automation name starting with
 * "Selected ", and the selection then moves down one. Unmarking clears the background and resets
 * the name without that prefix. Select stores the list view and list that Add and Remove then use.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Automation;

namespace MelleZo
{
    class SelectItemsForOperations

    {
        /// <summary>
        /// The marked entry matching the current item, or null when that item is not marked; its
        /// value decides between Remove and Add.
        /// </summary>
        private InterialFile _config;
        private ListViewItem _item { get; set; }
        private ListView _listview { get; set; }
        private List<InterialFile> _selitemlist { get; set; }


        //singleton
        private static SelectItemsForOperations _instance = new SelectItemsForOperations();

        public static SelectItemsForOperations getInstance()
        {
            if (_instance == null)
            {
                _instance = new SelectItemsForOperations();
            }

            return _instance;

        }

        private void Add()
        {
            _item.Background = System.Windows.Media.Brushes.RosyBrown;
            _selitemlist.Add(SingleSelectedItem.getInstance().SelectedItem(_listview));
            // Dots in the name and extension become spaces, and all parts are joined with no
            // separator.
            string ElementInfo = "Selected " + 
                                    SingleSelectedItem.getInstance().SelectedItem(_listview).Name.Replace(".", " ") +
                                    SingleSelectedItem.getInstance().SelectedItem(_listview).Extension.Replace(".", " ") +
                                    SingleSelectedItem.getInstance().SelectedItem(_listview).FileSize +
                                    SingleSelectedItem.getInstance().SelectedItem(_listview).ModificationDate;
            AutomationProperties.SetName(_item, ElementInfo);
            // Moving down one row lets repeated calls mark a run of consecutive items.
            _listview.SelectedIndex += 1;
        }
        private void Remove()
        {
            _item.Background = null;
            _selitemlist.Remove(_config);
            string ElementInfo = SingleSelectedItem.getInstance().SelectedItem(_listview).Name.Replace(".", " ") +
                                    SingleSelectedItem.getInstance().SelectedItem(_listview).Extension.Replace(".", " ") +
                                    SingleSelectedItem.getInstance().SelectedItem(_listview).FileSize +
                                    SingleSelectedItem.getInstance().SelectedItem(_listview).ModificationDate;
            AutomationProperties.SetName(_item, ElementInfo);
        }

        public void Select(ListView listview, List<InterialFile> selitemlist)
        {           
            _listview = listview;
            _selitemlist = selitemlist;
            try
            {
                // GUIDs here are compared with ==, which is case-sensitive, unlike the other GUID
                // checks.
                _config = selitemlist.Find(itm => itm.getGuid() == SingleSelectedItem.getInstance().SelectedItem(listview).getGuid());
            }
            catch
            {
                
            }
            _item = listview.ItemContainerGenerator.ContainerFromItem(listview.SelectedItem) as ListViewItem;
           
            // When no container is found for the selected item, nothing is toggled.
            if (_item != null)
            {
                if (_config != null)
                {
                    Remove();
                }
                else
                {
                    Add();
                }
            }

        }

    }
}
