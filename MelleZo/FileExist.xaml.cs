using System.Windows;
using System.Windows.Input;

namespace MelleZo
{
    /// <summary>
    /// Asks what to do with a file whose name is already in the PC library. The callers set
    /// fullpath and filename before the window is created.
    /// </summary>
    public partial class FileExist : Window
    {
        public static string fullpath;
        public static string filename;

        public FileExist()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FileName_lbl.Content = "File " + filename + " already exists.";
            FileName_lbl.Focus();
        }

        private void replace_btn_Click(object sender, RoutedEventArgs e)
        {
            FileManager.getInstance().addNewFileRelplace(fullpath, TranslationDicManager.DefaultID);
            this.Close();
        }

        /// <summary>
        /// The new file is added under the first free name_N.
        /// </summary>
        private void keepboth_btn_Click(object sender, RoutedEventArgs e)
        {
            FileManager.getInstance().addNewFileWithNewName(fullpath, TranslationDicManager.DefaultID);
            this.Close();
        }

        private void cancel_btn_Click(object sender, RoutedEventArgs e)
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
