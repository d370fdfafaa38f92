/*
 * Dialog window that shows a file's name, extension, size with a " b" suffix and modification
 * date; it puts focus on the name label and closes on Escape or through a routed-event handler.
 */
using System.Windows;
using System.Windows.Input;

namespace MelleZo
{
    public partial class Details_Item : Window
    {
        public Details_Item(string name, string ext, string size, string location, string transfileloc, string modifdate)
        {
            InitializeComponent();
            this.FileName.Content = name;
            FileExt.Content = ext;
            FileSize.Content = size + " b";
            Filemodif.Content = modifdate;
            this.FileNamelbl.Focus();
        }            

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape closes the window, and the key is still passed on to the base handler.
            if (e.Key == Key.Escape)
            {
                Close();
            }            

            base.OnKeyDown(e);
        }        

        private void Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
    }
}
