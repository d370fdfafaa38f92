/*
 * Dialog for choosing the default translation method and table. On load it reads the saved choice
 * through TranslateModeSerializer, writing defaults first if reading throws, and preselects the
 * saved method and table. Choosing a method refills the table list. OK stores a new
 * TranslationDicManager.DefaultID, saves it with the always-ask flag and closes; Escape and the
 * other button close without saving.
 */
using FCPLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelleZo
{
    /// <summary>
    /// Interaction logic for translatemode.xaml
    /// </summary>

    public partial class TranslateMode : Window
    {
        /// <summary>
        /// Values from the settings file; sTag is never edited here and is written back unchanged
        /// on OK.
        /// </summary>
        private int sMethod, sTable, sTag;
        private Boolean alwaysask;
        public TranslateMode()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Listview_radiobutton.Items.Clear();
            Listview_radiobutton.ItemsSource = TranslationDicManager.getInstance().getMethods();
            try
            {
                // An exception gets out of Deserialize only when the file can't be opened, for
                // example before any settings were saved, and the catch below handles that case.
                TranslateModeSerializer.getInstance().Deserialize();
                this.sMethod = TranslateModeSerializer.getInstance().getSaveMethod();
                this.sTable = TranslateModeSerializer.getInstance().getSaveTable();
                this.sTag = TranslateModeSerializer.getInstance().getSaveTag();
                this.alwaysask = TranslateModeSerializer.getInstance().getAlwaysAsk();
                Listview_radiobutton.SelectedIndex = 0;
                Listview_table.SelectedIndex = 0;
            }
            catch    //Füge die Defaulteinstellungen in die Datei "ConversionMode.binary" ein, falls es die Datei nicht gibt.
            {
                // Defaults are the computer method, table 1, tag 0 and always ask on; they are
                // written and then read back, so both paths end with the same fields set.
                TranslateModeSerializer.getInstance().Serialize((int)TranslationDicManager.TranslateMethods.tm_Computer, 1, 0, true);
                TranslateModeSerializer.getInstance().Deserialize();
                this.sMethod = TranslateModeSerializer.getInstance().getSaveMethod();
                this.sTable = TranslateModeSerializer.getInstance().getSaveTable();
                this.sTag = TranslateModeSerializer.getInstance().getSaveTag();
                this.alwaysask = TranslateModeSerializer.getInstance().getAlwaysAsk();
                Listview_radiobutton.SelectedIndex = 0;
                Listview_table.SelectedIndex = 0;
            }

            foreach (TranslateMethod translator in TranslationDicManager.getInstance().getMethods())
            {
                if (this.sMethod == translator.ID)
                {
                    // Setting SelectedItem raises selitemmethods, which loads this method's
                    // tables; if no ID matches, the first method selected earlier by SelectedIndex
                    // 0 stays selected.
                    this.Listview_radiobutton.SelectedItem = translator;
                    break;
                }
            }
            foreach (TranslateTable item in ((TranslateMethod)Listview_radiobutton.SelectedItem).getTables())
            {
                if (this.sTable == item.ID)
                {
                    this.Listview_table.SelectedItem = item;
                    break;
                }
                // Runs for each table before a match, or for every table when none matches, so in
                // that case the first table stays selected.
                Listview_table.SelectedIndex = 0;
            }
            // Setting IsChecked raises the Checked or Unchecked handler, which keeps alwaysask in
            // step with the box.
            alwaysask_chbox.IsChecked = alwaysask;
            ShowTranslateModeDialog.getInstance().SetAlways(alwaysask);
        }
        private void selitemmethods(object sender, SelectionChangedEventArgs args)
        {
            TranslateMethod selitem = (TranslateMethod)(Listview_radiobutton.SelectedItem);
            // Each method selection replaces the table list; the first table is chosen whenever
            // nothing is selected after the change.
            Listview_table.ItemsSource = selitem.getTables();
            if (Listview_table.SelectedItem == null)
            {
                Listview_table.SelectedIndex = 0;
            }
        }
        private void selitemtables(object sender, SelectionChangedEventArgs args)
        {

        }



        private void OK_Click(object sender, RoutedEventArgs e)
        {
            TranslateMethod selmeth = (TranslateMethod)Listview_radiobutton.SelectedItem;
            TranslateTable seltab = (TranslateTable)Listview_table.SelectedItem;

            // Method and table IDs are narrowed to byte and ushort, so only their low 8 and 16
            // bits are kept.
            TranslationDicManager.DefaultID = new TranslatorID((byte)selmeth.ID, (ushort)seltab.ID, (byte)this.sTag);

            TranslateModeSerializer.getInstance().Serialize(TranslationDicManager.DefaultID.Method, TranslationDicManager.DefaultID.Table, TranslationDicManager.DefaultID.Tag, alwaysask);
            ShowTranslateModeDialog.getInstance().SetAlways(alwaysask);

            this.Close();
        }

        private void AlwaysAsk(object sender, RoutedEventArgs e)
        {

        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Setting DialogResult requires the window to have been opened with ShowDialog, as
                // ShowTranslateModeDialog does; nothing is saved on this path.
                this.DialogResult = false;
                this.Close();
            }
            base.OnKeyDown(e);
        }

        private void alwaysask_chbox_Checked(object sender, RoutedEventArgs e)
        {
            alwaysask = true;
            alwaysask_chbox.IsChecked = alwaysask;
        }

        private void alwaysask_chbox_Unchecked(object sender, RoutedEventArgs e)
        {
            alwaysask = false;
            alwaysask_chbox.IsChecked = alwaysask;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
