/*
 * Window that shows "Delete successful" as soon as it loads. It hides the system menu and close
 * button, leaves through its OK button, and raises the static RemovePCWindowsUnloadEvent when it
 * unloads.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace MelleZo
{

    public partial class RemoveDialogPC : Window
    {

        public delegate void RemovePCWindowsUnload();
        public static event RemovePCWindowsUnload RemovePCWindowsUnloadEvent;

        private int currentdeletecount = 0;
        private int deleteokcount = 0;
        private int errordelete = 0;

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public RemoveDialogPC()
        {
            InitializeComponent();

            //disable exit button
            this.Loaded += ToolWindow_Loaded;
        }

        private void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU removes the title-bar close button, leaving OK as the way to
            // close.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            FileName_lbl.Focus();
            FileName_lbl.Content = "Delete successful";
        }

        /// <summary>
        /// Unloading notifies listeners through the static event; no per-window state is cleared.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            RemovePCWindowsUnloadEvent?.Invoke();

        }

        private void ok_btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
