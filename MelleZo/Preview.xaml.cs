/*
 * Read-only window showing a title and a text body. Read fills the title label and wraps the whole
 * text in one paragraph of a new FlowDocument in the viewer. Pressing Escape, or the Close
 * handler, closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MelleZo
{
    /// <summary>
    /// Logika interakcji dla klasy Preview.xaml
    /// </summary>
    public partial class Preview : Window
    {
        public Preview()
        {
            InitializeComponent();
        }

      
        /// <summary>
        /// Focus starts on the title label once the window loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbtitle.Focus();
        }

        public void Read(string content,string title)
        {
            lbtitle.Content = title;
            FlowDocument mcFlowDoc = new FlowDocument(new Paragraph() { Inlines = { content } });
            fdViewer.Document = mcFlowDoc;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            base.OnKeyDown(e);
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
