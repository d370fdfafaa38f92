/*
 * Rename dialog whose only code-behind behavior is on Escape: the key is marked handled and
 * DialogResult is set to false, so ShowDialog returns false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelleZo
{
    /// <summary>
    /// Logika interakcji dla klasy Rename.xaml
    /// </summary>
    public partial class Rename : Window
    {
        public Rename()
        {
            InitializeComponent();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.DialogResult = false;
                this.Close();
            }
            base.OnKeyDown(e);
        }
    }
}
