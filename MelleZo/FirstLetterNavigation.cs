/*
 * Moves keyboard focus in a ListView of InterialFile items to the first item whose name starts
 * with the character of a pressed key. The key arrives as a string and is lowercased. Three string
 * shapes are understood, and any other shape leaves focus unchanged.
 */
using System.Windows.Controls;


namespace MelleZo
{
    internal class FirstLetterNavigation
    {
        private static FirstLetterNavigation _instance = new FirstLetterNavigation();
        private string _currentkey;

        public static FirstLetterNavigation getInstance()
        {
            if (_instance == null)
            {
                _instance = new FirstLetterNavigation();
            }
            return _instance;
        }

        /// <summary>
        /// Scans items from top to bottom, with position tracking each item's index. Items whose
        /// container has not been generated, for example ones scrolled out of a virtualized view,
        /// give null and are skipped.
        /// </summary>
        public void SetFocus(ListView listview, string currentkey)
        {
            
                _currentkey = currentkey.ToLower();
                int position = -1;

            // A one-character string such as "A" is compared as it is, after lowercasing.
            if (_currentkey.Length == 1)
            {
                foreach (InterialFile item in listview.Items)
                {
                    position += 1;
                    ListViewItem myListViewItem = listview.ItemContainerGenerator.ContainerFromIndex(position) as ListViewItem;
                    if (((item.Name.Substring(0, 1).ToLower()) == _currentkey.Substring(0, 1)) && (myListViewItem != null))
                    {
                        myListViewItem.Focus();
                        return;
                            
                    }
                }
            }
            else if (_currentkey.Length == 2 && _currentkey.Substring(0, 1) == "d")
            {
                // A two-character string starting with "d", the way WPF names top-row digit keys
                // such as "D5", is matched on its second character. So "d5" finds names starting
                // with "5".
                foreach (InterialFile item in listview.Items)
                {
                    position += 1;
                    ListViewItem myListViewItem = listview.ItemContainerGenerator.ContainerFromIndex(position) as ListViewItem;
                    if (((item.Name.Substring(0, 1).ToLower()) == _currentkey.Substring(1, 1)) && (myListViewItem != null))
                    {
                        myListViewItem.Focus();
                        return;

                    }
                }
            }
            else if (_currentkey.Length == 7 && _currentkey.Substring(0, 1) == "n")
            {
                // A seven-character string starting with "n", as in "NumPad3", is matched on its
                // last character, here "3".
                foreach (InterialFile item in listview.Items)
                {
                    position += 1;
                    ListViewItem myListViewItem = listview.ItemContainerGenerator.ContainerFromIndex(position) as ListViewItem;
                    if (((item.Name.Substring(0, 1).ToLower()) == _currentkey.Substring(6, 1)) && (myListViewItem != null))
                    {
                        myListViewItem.Focus();
                        return;

                    }
                }
            }
           

        }
    }
}
