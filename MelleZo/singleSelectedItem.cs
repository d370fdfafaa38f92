/*
 * Returns a ListView's SelectedItem cast to InterialFile: null when nothing is selected, and an
 * InvalidCastException when the selected item is some other type.
 */
using System.Windows.Controls;

namespace MelleZo
{
    /// <summary>
    /// Gibt aus der Übergebenen Stellvertretender Datei zurück, die Datei-Klasse
    /// </summary>
    class SingleSelectedItem
    {
        private static SingleSelectedItem _instance = new SingleSelectedItem();
        public static SingleSelectedItem getInstance()
        {
            if (_instance == null)
            {
                _instance = new SingleSelectedItem();
            }
            return _instance;
        }

        public InterialFile SelectedItem(ListView listview)
        {          
            return (InterialFile)listview.SelectedItem;
        }

    }
}
