/*
 * Progress window for deletions that report back through FCPEvent messages. The constructor stores
 * the window in a static field, so the static fcpEventsstatic entry point can forward events to
 * it. Each OK or error event advances a counter and updates the label. When the count reaches
 * RemoveFilesOperation's total, the file list is requested again and OK is enabled with a success
 * or error summary.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using FCPLibrary;


namespace MelleZo
{

    public partial class RemoveDialog : Window
    {
        /// <summary>
        /// Removing WS_SYSMENU from the window style hides the title-bar system menu and close
        /// button, leaving the OK button as the way out.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public RemoveDialog()
        {
            InitializeComponent();

            _instance = this;
            //disable exit button
            this.Loaded += ToolWindow_Loaded;
        }
        private void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            FileName_lbl.Focus();
            
        }

        public delegate void RemoveWindowsUnload();
        public static event RemoveWindowsUnload RemoveWindowsUnloadEvent;

        private static RemoveDialog _instance;

        /// <summary>
        /// These counters belong to each dialog. currentdeletecount counts every result, and the
        /// other two split it into successes and errors.
        /// </summary>
        private int currentdeletecount = 0;
        private int deleteokcount = 0;
        private int errordelete = 0;

        /// <summary>
        /// Events that arrive while no dialog is open, before construction or after unload, are
        /// dropped.
        /// </summary>
        public static void fcpEventsstatic(FCPEvent fcp_event)
        {

            if (_instance != null)
            {
                _instance.fcpEvents(fcp_event);
            }
        }

   

        private void fcpEvents(FCPEvent fcp_event)
        {

           


            if (fcp_event.Type == FCPEvent.EventType.et_DeleteFileOK)
            {
                currentdeletecount += 1;
                deleteokcount += 1;
                
                // Label updates are queued on the window's dispatcher so they run on its UI
                // thread, whatever thread raised the event.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FileName_lbl.Content = "[" +currentdeletecount.ToString()+"/"+ RemoveFilesOperation.getInstance().TotalFilestoDelete().ToString()+"]";
                }));

                // All-success case. For example, with 3 files and 3 OK events, the third event
                // makes both counts 3.
                if (currentdeletecount == RemoveFilesOperation.getInstance().TotalFilestoDelete() && currentdeletecount == deleteokcount)
                {
                  
                    FCPControler.getInstance().getFileList();






                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //set variable enabled to true
                        ok_btn.IsEnabled = true;

                    }));


                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FileName_lbl.Content = "Delete  successful";

                    }));

                    
                }
                else if (currentdeletecount == RemoveFilesOperation.getInstance().TotalFilestoDelete() && errordelete >= 1)
                {
                    // Mixed case that ends on an OK event. With 3 files, an error followed by two
                    // OKs leaves currentdeletecount at 3 and deleteokcount at 2, so this branch
                    // reports "Delete error (1)".
                    FCPControler.getInstance().getFileList();

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //set variable enabled to true
                        ok_btn.IsEnabled = true;

                    }));

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FileName_lbl.Content = "Delete  error (" + errordelete + ")";

                    }));


                }

                
            }
            else if (fcp_event.Type == FCPEvent.EventType.et_DeleteFileError)
            {
                currentdeletecount += 1;
                errordelete += 1;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FileName_lbl.Content = "Delete  error";

                }));

                // Completion when the last result is an error. errordelete is already at least 1
                // from the increment above, so reaching the total here always ends in the error
                // summary.
                if (currentdeletecount == RemoveFilesOperation.getInstance().TotalFilestoDelete() && errordelete >= 1)
                {
                    FCPControler.getInstance().getFileList();

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //set variable enabled to true
                        ok_btn.IsEnabled = true;

                    }));

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FileName_lbl.Content = "Delete  error (" + errordelete + ")";

                    }));


                }
            }

        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            

            // Listeners are told first. Clearing _instance afterwards keeps later events from
            // reaching this closed window.
            RemoveWindowsUnloadEvent?.Invoke();
            _instance = null;
        }

        private void ok_btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
