/*
 * Shows progress for one batch of file transfers and then a final success or error state. The
 * constructor stores the window in the static _instance and subscribes to the FCPControler upload
 * and download progress events. The static entry points forward to that instance and do nothing
 * once it is cleared. Success, total and error counters are compared with the static
 * HowManyToSent, set by the caller, to decide when the batch has ended. Each UI change is queued
 * with Dispatcher.BeginInvoke, so it runs on the UI thread and the handler does not wait for it.
 */
using FCPLibrary;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace MelleZo {
    public partial class CopyDialog : Window {
        /// <summary>
        /// GWL_STYLE selects the window style word, and WS_SYSMENU is the style bit for the
        /// title-bar system menu and close button.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x00080000;
        /// <summary>
        /// The dialog that the static entry points forward to. The constructor sets it and
        /// Window_Unloaded clears it; a newly built dialog replaces the previous one.
        /// </summary>
        private static CopyDialog _instance;

        /// <summary>
        /// Set when the port drops. Upload errors that come afterwards are still counted but no
        /// longer change the labels.
        /// </summary>
        bool portdisconected = false;
        bool stateconected = false;
        /// <summary>
        /// totalcopy is successcopy plus errorcopy. It is compared with HowManyToSent to tell when
        /// every file has been accounted for.
        /// </summary>
        private int successcopy = 0;
        private int totalcopy = 0;
        private int errorcopy = 0;
        /// <summary>
        /// Set only by the abort button, and read through getAbort after the dialog closes.
        /// </summary>
        private bool abort = false;

        public static int Fileready { get; set; }
        /// <summary>
        /// Number of files expected in the batch. The caller sets it before events arrive, and
        /// clearvar resets it to 0.
        /// </summary>
        public static int HowManyToSent { get; set; }
        /// <summary>
        /// Shown as the position of the current file, "[HowManyReady + 1/HowManyToSent]"; it is not
        /// changed here apart from the reset in clearvar.
        /// </summary>
        public static int HowManyReady { get; set; }
        public delegate void CopyWindowsUnload();
        /// <summary>
        /// Raised from Window_Unloaded after the counters and static batch sizes have already been
        /// reset.
        /// </summary>
        public static event CopyWindowsUnload CopyWindowsUnloadEvent;
        /// <summary>
        /// Takes the value of totalcopy at the start of each event, before that event is counted,
        /// so it trails the count by one.
        /// </summary>
        public static int totalfiles { get; set; }

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// _instance is assigned before init subscribes, so forwarded calls reach this window as
        /// soon as progress events can fire.
        /// </summary>
        public CopyDialog() {
            InitializeComponent();
            _instance = this;
            init();

            this.Loaded += ToolWindow_Loaded;

        }

        /// <summary>
        /// Subscribes to the singleton controller. The controller's events keep references to this
        /// window until uninit removes them, so the two calls must be paired.
        /// </summary>
        public void init() {
            FCPControler.getInstance().UploadProcessEvent += MainWindow_UploadProcessEvent;
            FCPControler.getInstance().DownloadProcessEvent += MainWindow_DownloadProcessEvent;

        }

        public void uninit() {
            FCPControler.getInstance().UploadProcessEvent -= MainWindow_UploadProcessEvent;
            FCPControler.getInstance().DownloadProcessEvent -= MainWindow_DownloadProcessEvent;
        }

        /// <summary>
        /// Runs on Loaded, when the native window handle exists. Clearing only WS_SYSMENU keeps the
        /// other style bits and leaves ok and abort as the buttons that close the dialog.
        /// </summary>
        private void ToolWindow_Loaded(object sender, RoutedEventArgs e) {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            pb.Focus();
        }

        public static void fcpEventsstatic(FCPEvent fcp_event) {
            if ( _instance != null ) {
                _instance.fcpEvents(fcp_event);
            }
        }

        /// <summary>
        /// Counts each completion or error and ends the batch when the counts add up. Example with
        /// HowManyToSent = 3: three OKs end the batch with "Copy successful". With one error
        /// followed by two OKs, totalcopy reaches 3 with errorcopy 1, and the label shows "Copy
        /// error (1)".
        /// </summary>
        private void fcpEvents(FCPEvent fcp_event) {

            totalfiles = totalcopy;

            if ( fcp_event.Type == FCPEvent.EventType.et_UploadFileOK ) {
                successcopy++;
                totalcopy++;
                if ( (HowManyToSent - successcopy) == 0 && errorcopy == 0 ) {
                    pb.Dispatcher.BeginInvoke((Action)(() => pb.Value = 100));
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "Copy successful"));
                    this.Dispatcher.BeginInvoke((Action)(() => FileProgress_lbl.Content = "100 %"));
                    this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = true));
                    this.Dispatcher.BeginInvoke((Action)(() => abort_btn.IsEnabled = false));
                    // Refreshes the controller's file list once the batch has ended.
                    this.Dispatcher.BeginInvoke((Action)(() => FCPControler.getInstance().getFileList()));
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Focus()));

                }
                else if ( totalcopy == HowManyToSent && errorcopy >= 1 ) {
                    // The lambda reads errorcopy when it runs, not when it is queued, so it shows
                    // the count at that moment.
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "Copy error (" + errorcopy + ")"));
                    this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = true));
                    this.Dispatcher.BeginInvoke((Action)(() => abort_btn.IsEnabled = false));
                    this.Dispatcher.BeginInvoke((Action)(() => FCPControler.getInstance().getFileList()));
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Focus()));

                }
            }
            else if ( fcp_event.Type == FCPEvent.EventType.et_DownloadFileOK ) {
                successcopy++;
                totalcopy++;
                if ( (HowManyToSent - successcopy) == 0 && errorcopy == 0 ) {
                    pb.Dispatcher.BeginInvoke((Action)(() => pb.Value = 100));
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "Copy successful"));
                    this.Dispatcher.BeginInvoke((Action)(() => FileProgress_lbl.Content = "100 %"));
                    this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = true));
                    this.Dispatcher.BeginInvoke((Action)(() => abort_btn.IsEnabled = false));
                    this.Dispatcher.BeginInvoke((Action)(() => FCPControler.getInstance().getFileList()));
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Focus()));

                }
                else if ( totalcopy == HowManyToSent && errorcopy >= 1 ) {
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "Copy error (" + errorcopy + ")"));
                    this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = true));
                    this.Dispatcher.BeginInvoke((Action)(() => abort_btn.IsEnabled = false));
                    this.Dispatcher.BeginInvoke((Action)(() => FCPControler.getInstance().getFileList()));
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Focus()));


                }
            }
            else if ( fcp_event.Type == FCPEvent.EventType.et_DownloadFileError ) {

                // On the first download error, "Copy error" appears and ok is enabled, so the user
                // can close before the batch ends. The count appears once every file has been
                // accounted for.
                totalcopy++;
                errorcopy++;
                if ( errorcopy >= 1 ) {
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "Copy error"));
                    this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = true));
                }
                if ( totalcopy == HowManyToSent && errorcopy >= 1 ) {


                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "Copy error (" + errorcopy + ")"));
                    this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = true));
                    this.Dispatcher.BeginInvoke((Action)(() => abort_btn.IsEnabled = false));
                    this.Dispatcher.BeginInvoke((Action)(() => FCPControler.getInstance().getFileList()));
                    this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Focus()));


                }



            }
            else if ( fcp_event.Type == FCPEvent.EventType.et_PortDisconnected ) {
                // Close is queued to the UI thread, and the Unloaded cleanup then follows.
                this.Dispatcher.BeginInvoke((Action)(() => Close()));
                portdisconected = true;
                
            }
            else if ( fcp_event.Type == FCPEvent.EventType.et_UploadFileError ) {


                // Unlike the download error path, no UI change happens after a disconnect, and ok
                // is not enabled until the whole batch is accounted for.
                totalcopy++;
                errorcopy++;
                if ( !portdisconected ) {
                    if ( errorcopy >= 1 ) {
                        this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "Copy error"));

                    }
                    if ( totalcopy == HowManyToSent && errorcopy >= 1 ) {


                        this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "Copy error (" + errorcopy + ")"));
                        this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = true));
                        this.Dispatcher.BeginInvoke((Action)(() => abort_btn.IsEnabled = false));
                        this.Dispatcher.BeginInvoke((Action)(() => FCPControler.getInstance().getFileList()));
                        this.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Focus()));


                    }
                }

            }
            
        }

        /// <summary>
        /// Resets the counters and the static batch sizes, so the next dialog starts from zero.
        /// </summary>
        public void clearvar() {
            successcopy = 0;
            totalcopy = 0;
            errorcopy = 0;
            HowManyToSent = 0;
            HowManyReady = 0;
        }

        /// <summary>
        /// Passes 0 as count; the instance handlers do not read it.
        /// </summary>
        public static void MainWindow_UploadProcessEventstatic(int index, int size) {
            if ( _instance != null ) {
                _instance.MainWindow_UploadProcessEvent(index, size, 0);
            }
        }

        public static void MainWindow_DownloadProcessEventstatic(int index, int size) {
            if ( _instance != null ) {
                _instance.MainWindow_DownloadProcessEvent(index, size, 0);
            }
        }

        /// <summary>
        /// Percent is index * 100 / size; for example, 512 of 1024 gives "50 %". size must be
        /// non-zero, or the queued lambda divides by zero on the UI thread. The bar uses 101, so
        /// index == size gives 101, which the ProgressBar coerces to its Maximum of 100. index *
        /// 101 stays inside int only while index is under about 21 million.
        /// </summary>
        private void MainWindow_UploadProcessEvent(int index, int size, int count) {

            FileProgress_lbl.Dispatcher.BeginInvoke((Action)(() => FileProgress_lbl.Content = (index * 100 / size) + " %"));
            FileName_lbl.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "[" + (HowManyReady + 1) + "/" + HowManyToSent + "]"));
            pb.Dispatcher.BeginInvoke((Action)(() => pb.Maximum = 100));
            pb.Dispatcher.BeginInvoke((Action)(() => pb.Value = (index * 101 / size)));
            // Keeps ok disabled while a file is moving, so abort is the only way out mid-transfer.
            this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = false));
        }

        private void MainWindow_DownloadProcessEvent(int index, int size, int count) {
            FileProgress_lbl.Dispatcher.BeginInvoke((Action)(() => FileProgress_lbl.Content = (index * 100 / size) + " %"));
            FileName_lbl.Dispatcher.BeginInvoke((Action)(() => FileName_lbl.Content = "[" + (HowManyReady + 1) + "/" + HowManyToSent + "]"));
            pb.Dispatcher.BeginInvoke((Action)(() => pb.Maximum = 100));
            pb.Dispatcher.BeginInvoke((Action)(() => pb.Value = (index * 101 / size)));
            this.Dispatcher.BeginInvoke((Action)(() => ok_btn.IsEnabled = false));
        }

        private void ok_btn_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// The controller is told to abort before the flag is set and the window closes, so the
        /// opener can tell this case apart from ok through getAbort.
        /// </summary>
        private void abort_btn_Click(object sender, RoutedEventArgs e) {
            FCPControler.getInstance().abort();
            abort = true;
            Close();
        }

        public bool getAbort() {
            return abort;
        }

        /// <summary>
        /// The order matters: counters are reset, handlers are removed, listeners are notified, and
        /// only then is _instance cleared, so late static calls are dropped.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e) {
            clearvar();
            uninit();

            CopyWindowsUnloadEvent?.Invoke();
            _instance = null;
        }


    }
}
