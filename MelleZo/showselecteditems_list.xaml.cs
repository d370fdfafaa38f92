/*
 * Window that lists the given InterialFile entries and puts keyboard focus on the first row;
 * Escape or the button closes it.
 */
using FCPLibrary;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelleZo
{
    /// <summary>
    /// Interaction logic for showselecteditems_list.xaml
    /// </summary>
    public partial class Showselecteditems_list : Window
    {
        public Showselecteditems_list()
        {
            InitializeComponent();
        }

        public void Setlist(List<InterialFile> list)
        {
            // Items must be empty before ItemsSource is assigned, or WPF throws
            // InvalidOperationException.
            Listview_selitem.Items.Clear();
            Listview_selitem.ItemsSource = list;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Listview_selitem.SelectedIndex = 0;
            // The row container may not be generated yet at Loaded; then only the selection is set
            // and focus stays where it was.
            ListViewItem firstitem = Listview_selitem.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
            if(firstitem != null)
            {
                firstitem.Focus();
            }
            
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            base.OnKeyDown(e);
        }
    }
}
