/*
 * Keeps the most recently created dialog in a static field, so fcpEventsstatic, which is fed
 * controller events from elsewhere, can reach it; a port-disconnected event closes it. BeginInvoke
 * queues Close on the window's own thread, whatever thread delivers the event. Unloading raises
 * the static unload event and then clears the field.
 */
using System;
using System.Windows;
using FCPLibrary;

namespace MelleZo
{
    /// <summary>
    /// Shown after two failed listings in a row. It closes itself when the port disconnects.
    /// </summary>
    public partial class getFileListDialog : Window
    {
        public delegate void getFileListDialogWindowsUnload();
        public static event getFileListDialogWindowsUnload getFileListDialogWindowsUnloadEvent;

        private static getFileListDialog _instance;

        public getFileListDialog()
        {
            InitializeComponent();
            _instance = this;
        }

        public static void fcpEventsstatic(FCPEvent fcp_event)
        {
            if (_instance != null)
            {
                _instance.fcpEvents(fcp_event);
            }
        }

        private void fcpEvents(FCPEvent fcp_event)
        {
            if (fcp_event.Type == FCPEvent.EventType.et_PortDisconnected)
            {
                this.Dispatcher.BeginInvoke((Action)(() => Close()));
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            getFileListDialogWindowsUnloadEvent?.Invoke();
            _instance = null;
        }

        private void ok_btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
