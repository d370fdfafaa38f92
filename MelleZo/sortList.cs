/*
 * Sorts a ListView's default collection view by one property, switching between ascending and
 * descending on every call. The direction flag lives in the one shared instance, so it alternates
 * across all lists and columns: sorting by Name and then by FileSize gives Name ascending, then
 * FileSize descending.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelleZo
{
    class SortList
    {
        private static SortList _instance = new SortList();
        private bool directionasc = true;
        public static SortList getInstance()
        {
            if (_instance == null)
            {
                _instance = new SortList();
            }
            return _instance;
        }
        public void SortListBy(ListView listview, string sortby)
        {
            listview.Items.SortDescriptions.Clear();
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(listview.ItemsSource);
            if (directionasc)
            {
                view.SortDescriptions.Add(new SortDescription(sortby, ListSortDirection.Ascending));
                directionasc = false;
            }
            else if (!directionasc)
            {
                view.SortDescriptions.Add(new SortDescription(sortby, ListSortDirection.Descending));
                directionasc = true;
            }
        }
    }
}
