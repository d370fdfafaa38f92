/*
 * Drives a two-pane file window: Listview_PCFile shows the local files held by FileManager, and
 * Listview_BIFile shows the device file list that FCPControler reports after a connection.
 * Window_Loaded must run first, because it initialises the managers, binds the local list and
 * subscribes fcpEvents and the connection handlers. Menu, keyboard and drag-and-drop handlers pick
 * a pane from currentcolumn. They act on that pane's marked set (SelItemPCList or SelItemBIList)
 * or, when nothing is marked, on the highlighted row. Copy queues uploads through AddtoBI or
 * downloads through GetFile and records the batch size, and fcpEvents counts each completion or
 * error against that size before resetting the counters and reloading the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FCPLibrary;
using System.IO;
using System.Data;
using Microsoft.Win32;


namespace MelleZo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Files marked in the local pane for batch actions. SelectItems toggles entries and
        /// SelectallItems fills or empties the list. Copy, Remove, menu_save, clipboard copy and
        /// the local drag read it. Entries are matched by Name. The list is cleared after a
        /// finished upload batch, an abort, a sort, a save and a confirmed removal.
        /// </summary>
        private List<InterialFile> SelItemPCList = new List<InterialFile>();
        /// <summary>
        /// Files marked in the device pane, filled the same way as SelItemPCList and read by Copy,
        /// Remove and the device-pane drag. Remove also uses it to pass a single highlighted row to
        /// RemoveFilesOperation and empties it again afterwards.
        /// </summary>
        private List<InterialFile> SelItemBIList = new List<InterialFile>();
        /// <summary>
        /// Set to the device pane when a left press starts there, and passed as the source to
        /// DragDrop.DoDragDrop.
        /// </summary>
        private System.Windows.Controls.ListBox dragSource = null;
        /// <summary>
        /// Files whose download GetFile has requested but whose et_DownloadFileOK has not yet been
        /// handled. AddDownloadedFile finds an entry by guid, removes it and adds the file to the
        /// local store.
        /// </summary>
        private List<InterialFile> downloaded = new List<InterialFile>();
        /// <summary>
        /// Set at the end of Window_Loaded so that the first et_GetFileListOK runs the low-memory
        /// warning once. It is then set back to false, so later list refreshes skip the check.
        /// </summary>
        private bool checkmemoryspace = false;
        /// <summary>
        /// Row index that ItemContainerGenerator_StatusChangedPC focuses when containers are
        /// regenerated. Listview_PCFile_SelectionChanged updates it only for indexes above 0, so
        /// selecting row 0 or clearing the selection keeps the previous value.
        /// </summary>
        private int IndexPCItem;
        /// <summary>
        /// Updated like IndexPCItem, only for device-pane indexes above 0.
        /// </summary>
        private int IndexBIItem;
        /// <summary>
        /// Last state and port name reported by deviceStateEvent. Connect_Click and FirstMethod
        /// pass portName to manualConnect, so a connect attempt uses the most recently reported
        /// port.
        /// </summary>
        private Boolean portState = false;
        private string portName = "";
        /// <summary>
        /// Holds a default DeviceInfo until et_GetDeviceInfoOK replaces it with the controller's
        /// result. DeviceInfo_Click and the info labels read the version and serial from it.
        /// </summary>
        FCPLibrary.DeviceInfo deviceInfo = new FCPLibrary.DeviceInfo();
        /// <summary>
        /// True from the moment ShowgetFileListErrorDialog queues the error dialog until that
        /// dialog's unload event calls getFileListDialogClosed. While it is true, repeated
        /// file-list errors do not open another dialog.
        /// </summary>
        private bool getFileListDialogOpen;
        /// <summary>
        /// Restores focus after an abort. et_Aborted sets setfocus and queues two getFileList
        /// calls. The et_GetFileListOK branch counts successes in setfocuscounter and moves focus
        /// back to the device pane on the second one.
        /// </summary>
        private bool setfocus = false;
        /// <summary>
        /// Set by Copy in the local pane so that WindowsEND restores selectedindexforcopy, the row
        /// highlighted when Copy started, instead of lastSelectedPC. WindowsEND clears it after
        /// use.
        /// </summary>
        private bool copyoperation;
        private int setfocuscounter = 0;
        /// <summary>
        /// Row indexes restored when a pane regains focus, after a dialog closes and when Tab
        /// switches panes. lastSelectedPC follows every local selection change, including -1 when
        /// nothing is selected. lastSelectedBI is saved only by Copy, Remove and Tab.
        /// </summary>
        private int lastSelectedPC {get;set;}
        private int lastSelectedBI {get;set;}
        /// <summary>
        /// Local-pane row highlighted when the last Copy began; WindowsEND reselects it after the
        /// copy dialog closes.
        /// </summary>
        private int selectedindexforcopy;
        /// <summary>
        /// Mirrors the last deviceStateEvent state; et_PortOpenError re-enables the connect
        /// controls only while it is true.
        /// </summary>
        private bool portExist = false;
        /// <summary>
        /// Set by connectionStateEvent. File-list errors are retried or reported only while it is
        /// true.
        /// </summary>
        private bool deviceconnected = false;
        /// <summary>
        /// Which pane user actions apply to: 1 for the local pane, 2 for the device pane. The
        /// GotFocus handlers set it, and DropPC sets it to 2 before copying from the device. It is
        /// 0 until either pane gains focus, and until then Copy, Remove, Preview and Details do
        /// nothing.
        /// </summary>
        private int currentcolumn;

        /// <summary>
        /// Batch counters for transfers. sizepclist and sizebilist hold how many uploads or
        /// downloads the current batch queued. readyfiles counts successes, and copycount counts
        /// every finished transfer, success or error. When copycount reaches the batch size,
        /// fcpEvents resets them all. Example: with three uploads of which one fails, the third
        /// event brings copycount to 3 while readyfiles is 2.
        /// </summary>
        private int sizepclist=0;
        private int sizebilist=0;
        private int readyfiles=0;
        private int copycount=0;
        /// <summary>
        /// Count of consecutive et_GetFileListError events; a success resets it. The first error
        /// retries getFileList and the second opens the error dialog. Being a byte, it wraps from
        /// 255 back to 0.
        /// </summary>
        private byte e_GetFileListError=0;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by a header click in that pane and cleared by the pane's MouseUp handler. While set,
        /// the pane's left-press handler starts no drag.
        /// </summary>
        private bool sortpc = false;
        private bool sortbi = false;
        /// <summary>
        /// Set when a left press begins in that pane. DropPC and DropBI read them to tell a drag
        /// between the two panes from files dropped in from outside the window.
        /// </summary>
        private bool clickonpc = false;
        private bool clickonbi = false;

        /// <summary>
        /// Set when a drag leaves the device or local pane. DropPC needs leavebi to treat a drop as
        /// a copy from the device. The local drag clears its marks only when leavepc and mouseup
        /// are both set.
        /// </summary>
        private bool leavebi = false;
        private bool leavepc = false;
        private bool mouseup = false;

        /// <summary>
        /// Start-up order matters. PathManager, DBManager and the translation dictionary are
        /// initialised before FileManager is filled from the database list and bound to the local
        /// pane. fcpEvents is subscribed before FCPControler.init, so events raised during init
        /// already reach it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PathManager.init();
            DBManager.getInstance().init();
            TranslationDicManager.getInstance().init();

            List<InterialFile> list = DBManager.getInstance().getFileList();
            FileManager.getInstance().init(list);

            // WPF requires Items to be empty before ItemsSource is assigned, so any items are
            // cleared first.
            Listview_PCFile.Items.Clear();

            Listview_PCFile.ItemsSource = FileManager.getInstance().getLocalList();

            ConnectionControler.getInstance().init();
            ConnectionControler.getInstance().connectionStateEvent += new ConnectionControler.ConnectionStateDel(MainWindow_connectionStateEvent);
            ConnectionControler.getInstance().deviceStateEvent += new ConnectionControler.DeviceStateDel(MainWindow_deviceStateEvent);

            Listview_BIFile.Items.Clear();

            FCPControler.getInstance().fcpLibEvnet += new FCPControler.FCPLibEventDel(fcpEvents);
            FCPControler.getInstance().init();

            // Focusing the local pane runs Listview_PCFile_GotFocus, which sets currentcolumn to 1
            // and makes the pane non-focusable; Focusable is switched back on two lines below.
            Keyboard.Focus(Listview_PCFile);
            Listview_PCFile.SelectedIndex = 0;
            Listview_PCFile.Focusable = true;

            // Each time containers for the local pane are generated,
            // ItemContainerGenerator_StatusChangedPC refocuses the row at IndexPCItem.
            this.Listview_PCFile.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChangedPC);

            // The dialogs raise static unload events. Each one is routed to WindowsEND so focus
            // and selection return to the active pane when a dialog closes; the file-list error
            // dialog also clears getFileListDialogOpen.
            CopyDialog.CopyWindowsUnloadEvent += new CopyDialog.CopyWindowsUnload(WindowsEND);
            RemoveDialog.RemoveWindowsUnloadEvent += new RemoveDialog.RemoveWindowsUnload(WindowsEND);
            getFileListDialog.getFileListDialogWindowsUnloadEvent += new getFileListDialog.getFileListDialogWindowsUnload(WindowsEND);
            getFileListDialog.getFileListDialogWindowsUnloadEvent += new getFileListDialog.getFileListDialogWindowsUnload(getFileListDialogClosed);
            RemoveDialogPC.RemovePCWindowsUnloadEvent += new RemoveDialogPC.RemovePCWindowsUnload(WindowsEND);

            TmpDirClear.Clear();

            // Restores the saved translation settings and makes them the default TranslatorID. Any
            // exception in this block opens the TranslateMode dialog instead.
            try
            {
                TranslateModeSerializer.getInstance().Deserialize();
                int saveMethod = TranslateModeSerializer.getInstance().getSaveMethod();
                int saveTable = TranslateModeSerializer.getInstance().getSaveTable();
                int saveTag = TranslateModeSerializer.getInstance().getSaveTag();
                bool saveAlwaysAsk = TranslateModeSerializer.getInstance().getAlwaysAsk();
                // The saved values are narrowed by casts: a method value of 300 would become byte
                // 44, and the table value keeps only its low 16 bits.
                TranslationDicManager.DefaultID = new TranslatorID((byte)saveMethod, (ushort)saveTable, (byte)saveTag);
                ShowTranslateModeDialog.getInstance().SetAlways(saveAlwaysAsk);
            }catch
            {
                ShowConversionDialog();
            }

            // Armed last, so the memory warning runs on the first file list received after
            // start-up.
            checkmemoryspace = true;
        }

        /// <summary>
        /// Handler for the error dialog's unload event; lets the next pair of list errors open the
        /// dialog again.
        /// </summary>
        private void getFileListDialogClosed()
        {
            getFileListDialogOpen = false;
        }

        /// <summary>
        /// Called when any of the four dialogs unloads. It returns focus to the active pane and
        /// reselects a row. After a copy in the local pane that is the row highlighted when Copy
        /// started; otherwise it is the last saved index. MoveFocus is then requested in the Next
        /// or Previous direction. With currentcolumn 0 it does nothing.
        /// </summary>
        private void WindowsEND() 
        {       
                if (currentcolumn == 1)
                {
                    Listview_PCFile.Focus();
                    Keyboard.Focus(Listview_PCFile);
                    if (copyoperation)
                    {
                        Listview_PCFile.SelectedIndex = selectedindexforcopy;
                        copyoperation = false;
                    }
                    else
                    { Listview_PCFile.SelectedIndex = lastSelectedPC; }
                    
                    this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));

                }
                else if (currentcolumn == 2)
                {
                    Listview_BIFile.Focus();
                    Keyboard.Focus(Listview_BIFile);
                    Listview_BIFile.SelectedIndex = lastSelectedBI;
                    this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Previous));
                }
        }

        /// <summary>
        /// Reports whether the device's port is present. Fields are set directly, while the connect
        /// button and menu are changed through the dispatcher, so the handler works from whichever
        /// thread raises it.
        /// </summary>
        void MainWindow_deviceStateEvent(bool state, string port)
        {
            portState = state;
            portName = port;
            FCPControler.getInstance().log("deviceStateEvent " + state.ToString() + port);
            if (state == false)
            {
                // An absent port disables connecting; a present port (below) enables it.
                connect_btn.Dispatcher.BeginInvoke(
                    new Action(() => { connect_btn.IsEnabled = false; }));
                connect_menu.Dispatcher.BeginInvoke(
                       new Action(() => { connect_menu.IsEnabled = false; }));
                portExist = false;
            }

            if (state == true)
            {
                connect_btn.Dispatcher.BeginInvoke(
                    new Action(() => { connect_btn.IsEnabled = true; }));
                connect_menu.Dispatcher.BeginInvoke(
                       new Action(() => { connect_menu.IsEnabled = true; }));
                portExist = true;
            }
        }

        /// <summary>
        /// Updates the window when the connection opens or closes. On connect it enables the device
        /// pane and open-with-transfer; the connect and disconnect controls are left to fcpEvents,
        /// which sets them once device info or its error arrives. On disconnect it unbinds the
        /// device pane and disables every device control.
        /// </summary>
        void MainWindow_connectionStateEvent(bool state)
        {
            FCPControler.getInstance().log("connectionStateEvent " + state.ToString());
            if (state == true)
            {
                lblconnected.Dispatcher.BeginInvoke(
                    new Action(() => { lblconnected.Content = "CONNECTED"; }));
                lblconnected.Dispatcher.BeginInvoke(
                    new Action(() => { lblconnected.Foreground = Brushes.Green; }));

                
                Image_device.Dispatcher.BeginInvoke(new Action(() => { Image_device.Source = new BitmapImage(new Uri(@"/Media/CDevice.png", UriKind.Relative)); }));

                Listview_BIFile.Dispatcher.BeginInvoke(
                    new Action(() => { Listview_BIFile.IsEnabled = true; }));

                Openwithtransftopmenu.Dispatcher.BeginInvoke(
                   new Action(() => { Openwithtransftopmenu.IsEnabled = true; }));

                // Queued to the dispatcher and shown with DefaultDesktopOnly, like the other
                // message boxes here.
                this.Dispatcher.BeginInvoke(
                    new Action(() => { System.Windows.MessageBox.Show("Device connected", "Connected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly); }));
                deviceconnected = true;
            }
            else if (state == false)
            {
                lblconnected.Dispatcher.BeginInvoke(
                    new Action(() => { lblconnected.Content = "NOT CONNECTED"; }));
                lblconnected.Dispatcher.BeginInvoke(
                    new Action(() => { lblconnected.Foreground = Brushes.Red; }));

                Image_device.Dispatcher.BeginInvoke(new Action(() => { Image_device.Source = new BitmapImage(new Uri(@"/Media/NCDevice.png", UriKind.Relative)); }));

                Listview_BIFile.Dispatcher.BeginInvoke(
                    new Action(() => { Listview_BIFile.IsEnabled = false; }));
                // Removing the ItemsSource empties the device pane, so files from the lost device
                // are no longer shown; SelItemBIList is not cleared here.
                Listview_BIFile.Dispatcher.BeginInvoke(new Action(() => { Listview_BIFile.ItemsSource = null; }));

                connect_btn.Dispatcher.BeginInvoke(
                    new Action(() => { connect_btn.IsEnabled = false; }));
                disconnect_btn.Dispatcher.BeginInvoke(
                    new Action(() => { disconnect_btn.IsEnabled = false; }));
                connect_menu.Dispatcher.BeginInvoke(
                    new Action(() => { connect_menu.IsEnabled = false; }));
                disconnect_menu.Dispatcher.BeginInvoke(
                    new Action(() => { disconnect_menu.IsEnabled = false; }));
                deviceinfo_menu.Dispatcher.BeginInvoke(
                    new Action(() => { deviceinfo_menu.IsEnabled = false; }));

                Openwithtransftopmenu.Dispatcher.BeginInvoke(
                   new Action(() => { Openwithtransftopmenu.IsEnabled = false; }));

                this.Dispatcher.BeginInvoke(
                    new Action(() => { System.Windows.MessageBox.Show("Device disconnected", "Not Connected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly); }));
                deviceconnected = false;
            }
           
        }

        /// <summary>
        /// The copy dialog is created now but shown modally through BeginInvoke. The caller
        /// therefore returns and can queue its transfers and HowManyToSent before the dialog's
        /// modal loop starts.
        /// </summary>
        private void ShowCopyDialog()
        {
            CopyDialog wnd = new CopyDialog();
            wnd.Owner = this;
            this.Dispatcher.BeginInvoke(new Action(() => { wnd.ShowDialog(); }));
        }

        /// <summary>
        /// Shown modally and synchronously, so callers continue only after the user closes the
        /// translate-mode dialog.
        /// </summary>
        private void ShowConversionDialog()
        {
            TranslateMode wnd = new TranslateMode();
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        /// <summary>
        /// Deferred like ShowCopyDialog. Remove queues this dialog and then calls
        /// RemoveFilesOperation in the same handler.
        /// </summary>
        private void ShowDeletingDialog()
        {
            RemoveDialog wnd = new RemoveDialog();
            wnd.Owner = this;
            this.Dispatcher.BeginInvoke(new Action(() => { wnd.ShowDialog(); }));
        }

        /// <summary>
        /// Modal and synchronous, unlike the device remove dialog. Remove clears the marks and
        /// reloads the local pane only after this dialog closes.
        /// </summary>
        private void ShowDeletingPCDialog()
        {
            RemoveDialogPC wnd = new RemoveDialogPC();
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        /// <summary>
        /// getFileListDialogOpen is set as soon as the dialog is queued, before it appears, so an
        /// error event handled in between does not queue a second one.
        /// </summary>
        private void ShowgetFileListErrorDialog()
        {
            getFileListDialog wnd = new getFileListDialog();
            wnd.Owner = this;
            this.Dispatcher.BeginInvoke(new Action(() => { wnd.ShowDialog(); }));
            getFileListDialogOpen = true;
        }

       /// <summary>
       /// Handles every FCPControler event. Each event is logged and passed to ConnectionControler
       /// first, then handled by type, and finally forwarded to the static handlers of the copy,
       /// remove and file-list dialogs. The start-up chain runs from et_StartFCPOK, which requests
       /// device info, to et_GetDeviceInfoOK or its error. Both of those request the file list, and
       /// et_GetFileListOK then binds the device pane.
       /// </summary>
       void fcpEvents(FCPEvent fcp_event)
        {
            FCPControler.getInstance().log("fcpEvents " + fcp_event.Type.ToString());
             ConnectionControler.getInstance().fcpAction(fcp_event);

             // A detected port changes nothing in the window; ConnectionControler has already
             // received the event.
             if (fcp_event.Type == FCPEvent.EventType.et_PortDetected)
             {

             }
             else if (fcp_event.Type == FCPEvent.EventType.et_PortDisconnected)
             {     
                 // Port lost: connecting becomes possible again, and the disconnect, device info
                 // and open-with-transfer controls are disabled.
                 connect_btn.Dispatcher.BeginInvoke(
                     new Action(() => { connect_btn.IsEnabled = true; }));

                 connect_menu.Dispatcher.BeginInvoke(
                    new Action(() => { connect_menu.IsEnabled = true; }));
                 
                 disconnect_btn.Dispatcher.BeginInvoke(
                     new Action(() => { disconnect_btn.IsEnabled = false; }));
                 
                 disconnect_menu.Dispatcher.BeginInvoke(
                   new Action(() => { disconnect_menu.IsEnabled = false; }));
                 
                 deviceinfo_menu.Dispatcher.BeginInvoke(
                   new Action(() => { deviceinfo_menu.IsEnabled = false; }));

                 Openwithtransftopmenu.Dispatcher.BeginInvoke(
                   new Action(() => { Openwithtransftopmenu.IsEnabled = false; }));
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_PortOpenError)
             {
                 // Connect controls come back only while deviceStateEvent last reported the port
                 // present.
                 if (portExist)
                 {
                     connect_btn.Dispatcher.BeginInvoke(
                         new Action(() => { connect_btn.IsEnabled = true; }));
                     connect_menu.Dispatcher.BeginInvoke(
                        new Action(() => { connect_menu.IsEnabled = true; }));
                 }
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_StartFCPOK)
             {
                 // Protocol started; device info is requested next.
                 FCPControler.getInstance().getDeviceInfoData();
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_StartFCPError)
             {
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_GetDeficeInfoError)
             {
                 // Without device info the file list is still requested and the controls are set
                 // as for a connected device; the info labels keep their previous text.
                 FCPControler.getInstance().getFileList();
                 connect_btn.Dispatcher.BeginInvoke(
                     new Action(() => { connect_btn.IsEnabled = false; }));
                 connect_menu.Dispatcher.BeginInvoke(
                    new Action(() => { connect_menu.IsEnabled = false; }));
                 disconnect_btn.Dispatcher.BeginInvoke(
                     new Action(() => { disconnect_btn.IsEnabled = true; }));
                 disconnect_menu.Dispatcher.BeginInvoke(
                   new Action(() => { disconnect_menu.IsEnabled = true; }));
                 deviceinfo_menu.Dispatcher.BeginInvoke(
                   new Action(() => { deviceinfo_menu.IsEnabled = true; }));
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_GetDeviceInfoOK)
             {
                 // Stores the device info, shows it in the labels, requests the file list and sets
                 // the controls for a connected device. The queued label lambdas read the
                 // deviceInfo field when they run.
                 deviceInfo = FCPControler.getInstance().getDeviceInfo();
                 deviceinfo_lbl.Dispatcher.BeginInvoke(
                     new Action(() => { deviceinfo_lbl.Content = "Device Info: "; }));
                 devicever_lbl.Dispatcher.BeginInvoke(
                     new Action(() => { devicever_lbl.Content = "version: " + deviceInfo.getVersion(); }));
                 devicesn_lbl.Dispatcher.BeginInvoke(
                     new Action(() => { devicesn_lbl.Content = "S/N: " + deviceInfo.getSerial(); }));

                 FCPControler.getInstance().getFileList();
                 connect_btn.Dispatcher.BeginInvoke(
                     new Action(() => { connect_btn.IsEnabled = false; }));
                 connect_menu.Dispatcher.BeginInvoke(
                   new Action(() => { connect_menu.IsEnabled = false; }));
                 disconnect_btn.Dispatcher.BeginInvoke(
                     new Action(() => { disconnect_btn.IsEnabled = true; }));
                 disconnect_menu.Dispatcher.BeginInvoke(
                   new Action(() => { disconnect_menu.IsEnabled = true; }));
                 deviceinfo_menu.Dispatcher.BeginInvoke(
                   new Action(() => { deviceinfo_menu.IsEnabled = true; }));

                 Openwithtransftopmenu.Dispatcher.BeginInvoke(
                   new Action(() => { Openwithtransftopmenu.IsEnabled = true; }));
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_GetFileListOK)
             {
                 // Binds the new device list and clears the error count, so a later error starts
                 // the retry sequence again.
                 List<InterialFile> list = FCPControler.getInstance().getFileListResult();
                 Listview_BIFile.Dispatcher.BeginInvoke(
                     new Action(() =>
                     { Listview_BIFile.ItemsSource = list; }));
                 e_GetFileListError = 0;

                 // Runs once after start-up. This message box is shown directly from the event
                 // handler rather than through the dispatcher.
                 if (checkmemoryspace == true)
                 {
                     if (CheckMemorySpaceInDevice.getInstance().Warning() == true)
                     {
                         System.Windows.MessageBox.Show("Low level of available memory !", "Memory space", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                     }
                     checkmemoryspace = false;
                 }

                 // Counts list successes after an abort. The first of the two queued refreshes
                 // raises setfocuscounter to 1 and the second to 2. The second restores focus and
                 // lastSelectedBI to the device pane and resets both values.
                 if (setfocus == true)
                 {                     
                     setfocuscounter++;                   
                     if (setfocuscounter > 1)
                     {
                         setfocuscounter = 0;
                         setfocus = false;
                         this.Dispatcher.BeginInvoke(new Action(() => { Listview_BIFile.Focus(); }));
                         this.Dispatcher.BeginInvoke(new Action(() => { Keyboard.Focus(Listview_BIFile); }));
                         this.Dispatcher.BeginInvoke(new Action(() => { Listview_BIFile.SelectedIndex = lastSelectedBI; }));
                         this.Dispatcher.BeginInvoke(new Action(() => { this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Previous)); }));
 
                     }
                 
                 }

             }
             else if (fcp_event.Type == FCPEvent.EventType.et_GetFileListError)
             {
                 // Errors are acted on only while connected. With e_GetFileListError at 1 the list
                 // is requested again. At 2 the error dialog is queued and the count reset, unless
                 // the dialog is already open; in that case the count keeps rising until a success
                 // resets it.
                 if (deviceconnected)
                 { 
                 e_GetFileListError++;
                     if (e_GetFileListError <= 1)
                     {
                         this.Dispatcher.BeginInvoke(new Action(() => { FCPControler.getInstance().getFileList(); }));
                     }
                     else
                     {
                         if (!getFileListDialogOpen)
                         {
                             this.Dispatcher.BeginInvoke(new Action(() => { ShowgetFileListErrorDialog(); }));
                             e_GetFileListError = 0;
                         }
                     }
                 }
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_UploadFileOK)
             {
                 // Upload success: the copy dialog's counters are updated, then two checks can
                 // close the batch. With sizepclist 2, the second success makes copycount 2 and
                 // resets everything. readyfiles then equals the reset sizepclist of 0, so the
                 // second block runs as well. When an upload has failed, readyfiles stays below
                 // the batch size and only the copycount check closes it.
                 readyfiles++;
                 this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = readyfiles; }));
                 this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.Fileready = readyfiles; }));
                            
                 copycount++;
                 if (copycount == sizepclist)
                 {
                     readyfiles = 0;
                     sizepclist = 0;
                     copycount = 0;
                     this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = 0; }));
                     this.Dispatcher.BeginInvoke(new Action(() => { ReloadSourcePCList(); }));
                     this.Dispatcher.BeginInvoke(new Action(() => { Listview_PCFile.Items.Refresh(); }));
                     SelItemPCList.Clear();
                 }
                 
                 if (readyfiles == sizepclist)
                 {
                     this.Dispatcher.BeginInvoke(new Action(() => { ReloadSourcePCList(); }));
                     this.Dispatcher.BeginInvoke(new Action(() => { Listview_PCFile.Items.Refresh(); }));

                     readyfiles = 0;
                     sizepclist = 0;
                     copycount = 0;
                     SelItemPCList.Clear();

                     this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.Fileready = readyfiles; }));
                     this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = 0; }));
                 }
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_UploadFileError)
             {
                 // An upload error counts toward copycount only, so the batch still closes once
                 // every queued upload has either succeeded or failed.
                 copycount++;
                 if (copycount == sizepclist)
                 {
                     readyfiles = 0;
                     sizepclist = 0;
                     copycount = 0;
                     this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = 0; }));
                     this.Dispatcher.BeginInvoke(new Action(() => { ReloadSourcePCList(); }));
                     this.Dispatcher.BeginInvoke(new Action(() => { Listview_PCFile.Items.Refresh(); }));
                     SelItemPCList.Clear();
                 }
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_DownloadFileOK)
             {
                 // The downloaded file is added to the local store before the counters move; its
                 // guid comes from FCPControler.lastDownloadedGuid.
                 AddDownloadedFile(FCPControler.getInstance().lastDownloadedGuid);

                 readyfiles++;
                 this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = readyfiles; }));
                 this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.Fileready = readyfiles; }));

                 copycount++;
                 if (copycount == sizebilist)
                 {
                     readyfiles = 0;
                     sizebilist = 0;
                     copycount = 0;
                     this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = 0; }));
                     SelItemBIList.Clear();
                 }

                 // When every download of the batch has succeeded, the local pane is reloaded and
                 // the device list requested again. As with uploads, a reset by the copycount
                 // check above also makes this check true.
                 if (readyfiles == sizebilist)
                 {
                     this.Dispatcher.BeginInvoke(new Action(() => { ReloadSourcePCList(); }));
                     this.Dispatcher.BeginInvoke(new Action(() => { Listview_PCFile.Items.Refresh(); }));
                     this.Dispatcher.BeginInvoke(new Action(() => { FCPControler.getInstance().getFileList(); }));

                     readyfiles = 0;
                     sizebilist = 0;
                     copycount = 0;

                     this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.Fileready = readyfiles; }));
                     this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = 0; }));
                     SelItemBIList.Clear();
                 }

             }
             else if (fcp_event.Type == FCPEvent.EventType.et_DownloadFileError)
             {
                 // A download error counts as finished but not ready. When it completes the batch,
                 // the device pane's items view is refreshed.
                 copycount++;
                 if (copycount == sizebilist)
                 {
                     readyfiles = 0;
                     sizebilist = 0;
                     copycount = 0;

                     this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = 0; }));
                     this.Dispatcher.BeginInvoke(new Action(() => { Listview_BIFile.Items.Refresh(); }));
                     SelItemBIList.Clear();
                 }

             }
             else if (fcp_event.Type == FCPEvent.EventType.et_DeleteFileOK)
             {
               
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_DeleteFileError)
             {
               
             }
             else if (fcp_event.Type == FCPEvent.EventType.et_Aborted)
             {
                 // An abort clears both batches and both mark sets. Two getFileList calls are
                 // queued, and setfocus arms the focus restore that waits for the second
                 // et_GetFileListOK. The mark sets are cleared through the dispatcher, after this
                 // handler returns.
                 setfocus = true;
                 setfocuscounter = 0;

                 this.Dispatcher.BeginInvoke(new Action(() => { SelItemPCList.Clear(); }));
                 this.Dispatcher.BeginInvoke(new Action(() => { FCPControler.getInstance().getFileList(); }));
                 this.Dispatcher.BeginInvoke(new Action(() => { FCPControler.getInstance().getFileList(); }));

                 this.Dispatcher.BeginInvoke(new Action(() => { ReloadSourcePCList(); }));
                 this.Dispatcher.BeginInvoke(new Action(() => { Listview_PCFile.Items.Refresh(); }));
                 this.Dispatcher.BeginInvoke(new Action(() => { SelItemBIList.Clear(); }));
                 readyfiles = 0;
                 sizepclist = 0;
                 sizebilist = 0;
                 copycount = 0;
                 this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyReady = 0; }));
             }
             // Forwarded for every event type, after the window has queued its own updates.
             CopyDialog.fcpEventsstatic(fcp_event);
             RemoveDialog.fcpEventsstatic(fcp_event);
             getFileListDialog.fcpEventsstatic(fcp_event);
        }

        /// <summary>
        /// Closes the device connection before shutting the application down.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            ConnectionControler.getInstance().close();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Setting ItemsSource to null and back forces the pane to rebind even when getLocalList
        /// returns the same list instance. The default view is then refreshed so it re-reads the
        /// list.
        /// </summary>
        private void ReloadSourcePCList()
        {
            Listview_PCFile.ItemsSource = null;
            Listview_PCFile.ItemsSource = FileManager.getInstance().getLocalList();
            System.Windows.Data.CollectionViewSource.GetDefaultView(Listview_PCFile.ItemsSource).Refresh();
        }

        /// <summary>
        /// Sorts the local pane by name, sets sortpc, drops all marks and selects the last row:
        /// with 5 files that is index 4, and with none it is -1, meaning no selection. The three
        /// handlers below do the same for extension, size and modification date.
        /// </summary>
        private void headernamepc_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SortList.getInstance().SortListBy(Listview_PCFile, "Name");
            sortpc = true;
            SelItemPCList.Clear(); 
            Listview_PCFile.SelectedIndex = FileManager.getInstance().getLocalList().Count - 1; 
        }

        private void headerextpc_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SortList.getInstance().SortListBy(Listview_PCFile, "Extension");
            sortpc = true;
            SelItemPCList.Clear();
            Listview_PCFile.SelectedIndex = FileManager.getInstance().getLocalList().Count - 1; 
        }

        private void headersizepc_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SortList.getInstance().SortListBy(Listview_PCFile, "FileSize");
            sortpc = true;
            SelItemPCList.Clear();
            Listview_PCFile.SelectedIndex = FileManager.getInstance().getLocalList().Count - 1; 
        }

        private void headerlastmodpc_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SortList.getInstance().SortListBy(Listview_PCFile, "ModificationDate");
            sortpc = true;
            SelItemPCList.Clear();
            Listview_PCFile.SelectedIndex = FileManager.getInstance().getLocalList().Count - 1; 
        }

        /// <summary>
        /// Device-pane sorts work like the local ones but leave the selection where it is.
        /// </summary>
        private void headernamebi_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SortList.getInstance().SortListBy(Listview_BIFile, "Name");
            sortbi = true;
            SelItemBIList.Clear();
        }

        private void headerextbi_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SortList.getInstance().SortListBy(Listview_BIFile, "Extension");
            sortbi = true;
            SelItemBIList.Clear();
        }

        private void headersizebi_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SortList.getInstance().SortListBy(Listview_BIFile, "FileSize");
            sortbi = true;
            SelItemBIList.Clear();
        }

        private void headerlastmodbi_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SortList.getInstance().SortListBy(Listview_BIFile, "ModificationDate");
            sortbi = true;
            SelItemBIList.Clear();
        }

        /// <summary>
        /// Once containers exist, focuses the row at IndexPCItem. ContainerFromIndex returns null
        /// for a row without a generated container, and nothing is focused then.
        /// </summary>
        private void ItemContainerGenerator_StatusChangedPC(object sender, EventArgs e)
        {
            if (Listview_PCFile.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                if (IndexPCItem >= 0)
                {
                    ListViewItem listItem = Listview_PCFile.ItemContainerGenerator.ContainerFromIndex(IndexPCItem) as ListViewItem;
                    if (listItem != null)
                    {
                        listItem.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Lists the marked files of the active pane in a non-modal window, or reports that nothing
        /// is marked. F2 in Keyboard_Fun shows the same window modally.
        /// </summary>
        private void SelectedItemsList(object sender, RoutedEventArgs e)
        {
            if (currentcolumn == 1)
            {
                if (SelItemPCList.Count < 1)
                {
                    System.Windows.MessageBox.Show("No item selected", "Selected items list", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    Showselecteditems_list window = new Showselecteditems_list();
                    window.Setlist(SelItemPCList);
                    window.Show();
                }
            }

            if (currentcolumn == 2)
            {
                if (SelItemBIList.Count < 1)
                {
                    System.Windows.MessageBox.Show("No item selected", "Selected items list", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    Showselecteditems_list window = new Showselecteditems_list();
                    window.Setlist(SelItemBIList);
                    window.Show();
                }
            }
        }

        /// <summary>
        /// Shows a local text file in the Preview window: with exactly one mark it previews that
        /// file, and with no marks it previews the highlighted row. The file is read from the path
        /// PathManager gives for the file's guid. Any read or display exception is swallowed, so
        /// nothing appears. More than one mark, or the device pane, gets a message instead.
        /// </summary>
        private void Preview(object sender, RoutedEventArgs e)
        {
            if (currentcolumn == 1)
            {
                if (SelItemPCList.Count > 1)
                {
                    System.Windows.MessageBox.Show("More than one item selected", "Preview", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else if (SelItemPCList.Count == 1)
                {
                    try
                    {
                        foreach (InterialFile itm in SelItemPCList)
                        {
                            string content = File.ReadAllText(PathManager.interialFile(itm.getGuid()));
                            Preview previewWindow = new Preview();
                            previewWindow.Read(content, itm.Name);
                            previewWindow.ShowDialog();
                            break;
                        }
                    }catch { }
                }
                else if (SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile) != null && SelItemPCList.Count < 1)
                {
                    try
                    {
                        string content = File.ReadAllText(PathManager.interialFile(SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile).getGuid()));
                        Preview previewWindow = new Preview();
                        previewWindow.Read(content, SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile).Name);
                        previewWindow.ShowDialog();
                    }catch { }
                }
                else if (SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile) == null)
                { 
                System.Windows.MessageBox.Show("No item selected", "Preview", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
            }

            if (currentcolumn == 2)
            {            
                    System.Windows.MessageBox.Show("You can preview only a PC Files", "Preview", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
  
        /// <summary>
        /// Copies between panes according to currentcolumn. From the local pane it uploads the
        /// marked files, or the highlighted row when none are marked, skipping files isGuidOnReader
        /// reports as already present. From the device pane it downloads files whose guid and name
        /// are both new locally. Each path opens the copy dialog once and counts queued transfers
        /// into sizepclist or sizebilist. It sends that count as HowManyToSent, and fcpEvents later
        /// matches completions against it.
        /// </summary>
        private void Copy()
        {
            if (currentcolumn == 1)
            {
                // Remembered before any check, so WindowsEND restores this row whenever a dialog
                // next closes, even if this copy stops early.
                copyoperation = true;
                selectedindexforcopy = Listview_PCFile.SelectedIndex;
                lastSelectedPC = Listview_PCFile.SelectedIndex;
                sizepclist = 0;
                // Current device list, used only to skip the duplicate check when the device holds
                // no files.
                List<InterialFile> copyonList = FCPControler.getInstance().getFileListResult();

                // The device pane is enabled only between the connect and disconnect events, so
                // its state serves as the connection check.
                if (!Listview_BIFile.IsEnabled)
                {
                    System.Windows.MessageBox.Show("Device not connected", "Copy to Reader", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }

                // A single mark whose guid is already on the device stops the copy with a message
                // and no dialog.
                if (SelItemPCList.Count == 1)
                {
                    // ifcontiue makes sure the copy dialog is queued once, however many files are
                    // sent.
                    bool ifcontiue = false;
                    foreach (InterialFile itm in SelItemPCList)
                    {
                        if ((isGuidOnReader.getInstance().isGuid(itm)))
                        {
                            System.Windows.MessageBox.Show("File " + itm.Name + " with this ID already exists!", "Copy to Reader", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            return;
                        }
                        else
                        {
                            if (ifcontiue == false)
                            {
                                ShowCopyDialog();
                                ifcontiue = true;
                            }
                            sizepclist = 1;
                            this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = sizepclist; }));
                            AddtoBI(itm);
                        }
                    }
                }
                else if (SelItemPCList.Count > 1)
                {
                    // Multiple marks: after confirmation, each duplicate is reported first and
                    // then the rest are sent. With three marks of which one is on the device, one
                    // message appears and sizepclist ends at 2, so fcpEvents closes the batch
                    // after two upload results.
                    if (System.Windows.MessageBox.Show("Multiple files selected, would you like to copy all of them?", "Copy to Reader", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                    {
                        foreach (InterialFile selitem in SelItemPCList)
                        {
                            if ((isGuidOnReader.getInstance().isGuid(selitem)))
                            {
                                System.Windows.MessageBox.Show("File " + selitem.Name + " with this ID already exists!", "Copy to Reader", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            }
                        }

                        {
                            bool ifcontiue = false;
                            foreach (InterialFile itm in SelItemPCList)
                            {
                                if (!(isGuidOnReader.getInstance().isGuid(itm)))
                                {
                                    if (ifcontiue == false)
                                    {
                                        ShowCopyDialog();
                                        ifcontiue = true;
                                    }
                                    sizepclist++;
                                    // Each queued lambda reads sizepclist when it runs, which is
                                    // after this loop, so the dialog receives the final count.
                                    this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = sizepclist; }));
                                    AddtoBI(itm);
                                }
                            }
                        }
                    }
                }
                else if (SelItemPCList.Count == 0)
                {
                    if (SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile) != null)
                    {
                        // With an empty device list there is nothing to compare against, so the
                        // highlighted file is sent without the guid check.
                        if (copyonList.Count == 0)
                        {
                            ShowCopyDialog();				               
                            sizepclist = 1;
                            this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = sizepclist; }));
                            AddtoBI(SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile));
                        }
                        else
                        {
                            if (isGuidOnReader.getInstance().isGuid(SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile)))
                            {
                                System.Windows.MessageBox.Show("File " + SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile).Name + " with this ID already exists!", "Copy to Reader", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            }
                            else
                            {
                                ShowCopyDialog();				            
                                sizepclist = 1;
                                this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = sizepclist; }));
                                AddtoBI(SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile));
                            }
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("No item selected", "Copy to Reader", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            }

            // Download path. lastSelectedBI is saved for WindowsEND, and sizebilist restarts from
            // 0 for this batch.
            if (currentcolumn == 2)
            {   
                lastSelectedBI = Listview_BIFile.SelectedIndex;
                sizebilist = 0;
                if (SelItemBIList.Count == 1)
                {
                    // Reports why a marked file will be skipped. A matching guid is checked before
                    // a matching name, so each file gets at most one message.
                    foreach (InterialFile itm in SelItemBIList)
                    {
                        if (FileManager.getInstance().isGuidOnList(itm))
                            System.Windows.MessageBox.Show("File " + itm.Name + " with this ID already exists!", "Copy to PC", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        else if (FileManager.getInstance().checkFileNameExist(itm.Name))
                            System.Windows.MessageBox.Show("File " + itm.Name + " already exists!", "File exist", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }

                    // Only a file whose name and id are both new is downloaded.
                    foreach (InterialFile itm in SelItemBIList)
                    {
                        if (!FileManager.getInstance().checkFileNameExist(itm.Name) && !FileManager.getInstance().isGuidOnList(itm))
                        {
                            sizebilist = 1;
                            this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = sizebilist; }));
                            // HowManyToSent is queued before ShowCopyDialog queues ShowDialog, and
                            // the dispatcher runs them in that order.
                            ShowCopyDialog();
                            GetFile(itm);
                        }
                    }
                }
                else if (SelItemBIList.Count > 1)
                {
                    // Multiple marks follow the same pattern as the upload branch. With marks a, b
                    // and c where b's name already exists locally, b gets one message and
                    // sizebilist ends at 2.
                    if (System.Windows.MessageBox.Show("Multiple files selected, would you like to copy all of them?", "Copy to PC", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                    {
                        foreach (InterialFile itm in SelItemBIList)
                        {
                            if (FileManager.getInstance().isGuidOnList(itm))
                                System.Windows.MessageBox.Show("File " + itm.Name + " with this ID already exists!", "Copy to PC", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            else if (FileManager.getInstance().checkFileNameExist(itm.Name))
                                System.Windows.MessageBox.Show("File " + itm.Name + " already exists!", "File exist", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }

                        {
                            bool ifcontiue = false;
                            foreach (InterialFile itm in SelItemBIList)
                            {
                                if (!FileManager.getInstance().checkFileNameExist(itm.Name))
                                {
                                    if (!FileManager.getInstance().isGuidOnList(itm))
                                    {
                                        if (ifcontiue == false)
                                        {
                                            ShowCopyDialog();				               
                                            ifcontiue = true;
                                        }
                                        sizebilist++;
                                        this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = sizebilist; }));
                                        GetFile(itm);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (SelItemBIList.Count == 0)
                {
                    // Highlighted row only. The guid check runs first, then the name check, and
                    // the last branch covers a new name.
                    if (SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile) != null)
                    {
                        if (FileManager.getInstance().isGuidOnList(SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile)))
                        {
                            System.Windows.MessageBox.Show("File " + SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile).Name + " with this ID already exists!", "Copy to PC", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        else if (FileManager.getInstance().checkFileNameExist(SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile).Name))
                        {
                            System.Windows.MessageBox.Show("File " + SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile).Name + " already exists!", "File exist", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        else if (!FileManager.getInstance().checkFileNameExist(SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile).Name))
                        {
                            ShowCopyDialog();			            
                            sizebilist = 1;
                            this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = sizebilist; }));
                            GetFile(SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile));
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("No item selected", "Copy to PC", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            }
        }

        /// <summary>
        /// These menu and context-menu entries all call Copy, which takes the direction from
        /// currentcolumn rather than from the menu used.
        /// </summary>
        private void Copymenu(object sender, RoutedEventArgs e)
        {
            Copy();
        }

        private void CopytoBI_contextmenu(object sender, RoutedEventArgs e)
        {
            Copy();
        }

        private void CopytoPC_contextmenu(object sender, RoutedEventArgs e)
        {
            Copy();
        }

        /// <summary>
        /// Deletes files from the active pane after confirmation. Marked local files go through
        /// RemoveFilesOperation, a highlighted local row goes through FileManager.removeFile, and
        /// the local pane is reloaded. Confirmed device deletions all pass through
        /// RemoveFilesOperation. The sender and event arguments are not read, which lets
        /// Keyboard_Fun pass a file as sender.
        /// </summary>
        private void Remove(object sender, RoutedEventArgs e)
        {
            
            
            if (currentcolumn == 1)
            {

                // Saved so WindowsEND can reselect this row when the remove dialog closes.
                lastSelectedPC = Listview_PCFile.SelectedIndex;


                if (SelItemPCList.Count == 1)
                {
                    if (System.Windows.MessageBox.Show("Are you sure?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                    {
                        // Removal starts before the modal progress dialog is shown. The marks are
                        // cleared and the pane reloaded once the dialog closes.
                        RemoveFilesOperation.getInstance().RemoveFiles(SelItemPCList, currentcolumn);
                        ShowDeletingPCDialog();
                        SelItemPCList.Clear();
                        ReloadSourcePCList();
                        Listview_PCFile.Items.Refresh();
                    }
                }
                else if (SelItemPCList.Count > 1)
                {
                    if (System.Windows.MessageBox.Show("Multiple files selected, would you like to delete all of them?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                    {
                        RemoveFilesOperation.getInstance().RemoveFiles(SelItemPCList, currentcolumn);
                        ShowDeletingPCDialog();
                        SelItemPCList.Clear();
                        ReloadSourcePCList();
                        Listview_PCFile.Items.Refresh();

                    }
                }
                else if (SelItemPCList.Count == 0)
                {
                    if (SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile) != null)
                    {
                        if (System.Windows.MessageBox.Show("Are you sure?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                        {
                            FileManager.getInstance().removeFile(SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile));
                            ShowDeletingPCDialog();
                        }
                    }

                    else
                    {
                        System.Windows.MessageBox.Show("No item selected", "Delete", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }

                            // Runs in every no-mark case, confirmed or not, so the pane is
                            // reloaded even when nothing was deleted.
                            SelItemPCList.Clear();
                            ReloadSourcePCList();
                            Listview_PCFile.Items.Refresh();      
                }
            }

            if (currentcolumn == 2)
            {
                lastSelectedBI = Listview_BIFile.SelectedIndex;

                if (SelItemBIList.Count == 1)
                {
                    if (System.Windows.MessageBox.Show("Are you sure?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                    {
                        // For the device, the progress dialog is queued before
                        // RemoveFilesOperation runs; no device list refresh is requested here.
                        ShowDeletingDialog();
                        RemoveFilesOperation.getInstance().RemoveFiles(SelItemBIList, currentcolumn);
                        SelItemBIList.Clear();
                    }
                }

                else if (SelItemBIList.Count > 1)
                {
                    if (System.Windows.MessageBox.Show("Multiple files selected, would you like to delete all of them?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                    {
                        ShowDeletingDialog();
                        RemoveFilesOperation.getInstance().RemoveFiles(SelItemBIList, currentcolumn);
                        SelItemBIList.Clear();
                    }
                }
                else if (SelItemBIList.Count == 0)
                {
                    if (SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile) != null)
                    {
                        if (System.Windows.MessageBox.Show("Are you sure?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                        {
                            ShowDeletingDialog();
                            // The highlighted row is passed as a one-item marked list so the same
                            // RemoveFilesOperation call handles it; the list is then emptied
                            // again.
                            SelItemBIList.Add(SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile));
                            RemoveFilesOperation.getInstance().RemoveFiles(SelItemBIList, currentcolumn);
                            SelItemBIList.Clear();
                        }
                        SelItemBIList.Clear();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("No item selected", "Delete", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
                
            }
        }

        /// <summary>
        /// Toggles the highlighted row in the marked set; with no highlighted row it does nothing.
        /// Rows are matched by Name, so two files that share a name count as one mark.
        /// </summary>
        private void SelectItems(object sender, RoutedEventArgs e)
        {
            if (currentcolumn == 1 && Listview_PCFile.SelectedItem != null)
            {
                ListViewItem slect = Listview_PCFile.ItemContainerGenerator.ContainerFromItem(Listview_PCFile.SelectedItem) as ListViewItem;
                SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile);
                InterialFile Element_deselect = SelItemPCList.Find(itm => itm.Name == SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile).Name);
                if (Element_deselect != null)
                {
                    slect.Background = null;
                    SelItemPCList.Remove(Element_deselect);
                           
                } 
                else if (Element_deselect == null)
                {
                    // RosyBrown is the mark colour used by both panes and by SelectallItems;
                    // setting Background to null removes it.
                    slect.Background = System.Windows.Media.Brushes.RosyBrown; 
                    SelItemPCList.Add(SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile)); 
                } 
            }


            if (currentcolumn == 2 && Listview_BIFile.SelectedItem != null)
            {
                ListViewItem slect = Listview_BIFile.ItemContainerGenerator.ContainerFromItem(Listview_BIFile.SelectedItem) as ListViewItem;
                InterialFile Element_deselect = SelItemBIList.Find(itm => itm.Name == SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile).Name);
                if (Element_deselect != null)
                {
                    slect.Background = null;
                    SelItemBIList.Remove(Element_deselect); 
                }
                else if (Element_deselect == null)
                { 
                    slect.Background = System.Windows.Media.Brushes.RosyBrown; 
                    SelItemBIList.Add(SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile));
                } 
            }

        }

        /// <summary>
        /// Toggles all marks in the active pane: if the highlighted row is already marked, every
        /// mark is dropped; otherwise every file is marked. Example: with rows a and b marked and b
        /// highlighted it clears all marks, and with c highlighted it marks all files. Backgrounds
        /// are set by index, and a row without a generated container makes the cast give null; the
        /// resulting exception is skipped by the empty catch.
        /// </summary>
        private void SelectallItems(object sender, RoutedEventArgs e)
        {
            if (currentcolumn == 1)
            {
                InterialFile Element_deselect = SelItemPCList.Find(itm => itm.Name == SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile).Name);

                if (Element_deselect != null)
                {
                    SelItemPCList.Clear();
                    for (int i = 0; i < FileManager.getInstance().getLocalList().Count; i++)
                    {
                        try
                        {
                            ListViewItem slect = Listview_PCFile.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                            slect.Background = null;
                        }
                        catch { }
                    }

                    // The screen-reader helper receives the pane number with the change, 1 here
                    // and 2 for the device pane.
                    setAllItemsforScreenReader.getInstance().SetAllNotSelected(Listview_PCFile, 1);
                    System.Windows.MessageBox.Show("Deselected all files", "Deselected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else if (Element_deselect == null)
                {
                    SelItemPCList.Clear();
                    foreach (InterialFile itm in FileManager.getInstance().getLocalList())
                        SelItemPCList.Add(itm); 
                    for (int i = 0; i < FileManager.getInstance().getLocalList().Count; i++)
                    {
                        try
                        {
                            ListViewItem slect = Listview_PCFile.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                            slect.Background = System.Windows.Media.Brushes.RosyBrown;
                        }
                        catch { }

                    }
                    setAllItemsforScreenReader.getInstance().SetAlltSelected(Listview_PCFile, 1);                                           
                    System.Windows.MessageBox.Show("Selected all files", "Selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
            }

            if (currentcolumn == 2)
            {
                // Device files come from the controller's last file-list result rather than from
                // the pane's items.
                List<InterialFile> list_toSel = FCPControler.getInstance().getFileListResult();
                InterialFile Element_deselect = SelItemBIList.Find(itm => itm.Name == SingleSelectedItem.getInstance().SelectedItem(Listview_BIFile).Name);

                if (Element_deselect != null)
                {
                    SelItemBIList.Clear();


                    for (int i = 0; i < list_toSel.Count; i++)
                    {
                        try
                        {
                            ListViewItem slect = Listview_BIFile.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                            slect.Background = null;
                        }
                        catch { }
                    }
                    setAllItemsforScreenReader.getInstance().SetAllNotSelected(Listview_BIFile, 2);
                    System.Windows.MessageBox.Show("Deselected all files", "Unselected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else if (Element_deselect == null)
                {
                    SelItemBIList.Clear();
                    foreach (InterialFile itm in list_toSel)
                        SelItemBIList.Add(itm);
                    for (int i = 0; i < list_toSel.Count; i++)
                    {
                        try
                        {
                            ListViewItem slect = Listview_BIFile.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                            slect.Background = System.Windows.Media.Brushes.RosyBrown;
                        }
                        catch { }
                    }

                    setAllItemsforScreenReader.getInstance().SetAlltSelected(Listview_BIFile, 2); 
                    System.Windows.MessageBox.Show("Selected all files", "Selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                   
            }
        }

        /// <summary>
        /// Shows details of the highlighted row, not of the marks. Device files show "-" for size.
        /// </summary>
        private void Details()
        {
            if (currentcolumn == 1)
            {
                InterialFile item = (InterialFile)Listview_PCFile.SelectedItem;
                if (item != null)
                {
                    Details_Item details = new Details_Item(item.Name, item.Extension, item.FileSize.ToString(), item.getNoTranslatedPath(), item.getTranslatedPath(), item.ModificationDate);
                    details.Show();
                }
                else if (item == null)
                { 
                    System.Windows.MessageBox.Show("No item selected", "Details", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
            }

            if (currentcolumn == 2)
            {
                InterialFile item = (InterialFile)Listview_BIFile.SelectedItem;
                if (item != null)
                {
                    Details_Item details = new Details_Item(item.Name, item.Extension, "-", item.getNoTranslatedPath(), item.getTranslatedPath(), item.ModificationDate);
                    details.Show();
                }
                else if (item == null)
                { 
                    System.Windows.MessageBox.Show("No item selected", "Details", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
        }

        /// <summary>
        /// Both entries open details for the active pane.
        /// </summary>
        private void Detailsmenu(object sender, RoutedEventArgs e)
        {
            Details();  
        }

        private void Details_contextmenu(object sender, RoutedEventArgs e)
        {
            Details();
        }

        /// <summary>
        /// Adds files chosen through AddtoPCPanelDialog to the local store, then reloads the pane.
        /// </summary>
        private void menu_open(object sender, RoutedEventArgs e)
        {
            AddtoPCPanelDialog.getInstance().AddtoPC();
            ReloadSourcePCList();
            Listview_PCFile.Items.Refresh();
        }

        /// <summary>
        /// Adds chosen .txt or .brf files to the local store and sends each one to the device in
        /// one batch. The translate-mode dialog is shown first when the always-ask option is on.
        /// The method goes ahead only when connect_btn is disabled, which fcpEvents sets once
        /// device info or its error arrives. Files whose name already exists locally are reported
        /// and skipped.
        /// </summary>
        private void menu_openwithtransfer(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog(); // создаем диалоговое окно
            openFile.Multiselect = true;
            openFile.Filter = "Text file (*.txt)|*.txt|File brf (*.brf)|*.brf";
            openFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            bool? result = openFile.ShowDialog();
            if (result == true)
            {
                // Counts files sent in this batch. It is copied into sizebilist and sizepclist,
                // and the upload events in fcpEvents compare against sizepclist.
                int howmanytosend = 0;
                if(ShowTranslateModeDialog.getInstance().GetAlways()==true)
                {
                    ShowConversionDialog();
                }
                if (!connect_btn.IsEnabled)
                {
                    // Ask if file exists
                    foreach (string nextFile in openFile.FileNames)
                    {
                        if (FileManager.getInstance().checkFileNameExist(Path.GetFileName(nextFile)))
                        {
                            System.Windows.MessageBox.Show("File " + nextFile + " already exists!", "File exist", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                    }
                    
                    {
                        bool ifcontiue = false;

                        foreach (string nextFile in openFile.FileNames)
                        {
                            if (!FileManager.getInstance().checkFileNameExist(Path.GetFileName(nextFile)))
                            {
                                if (!ifcontiue)
                                {
                                    ShowCopyDialog();																
                                    ifcontiue = true;
                                }

                                howmanytosend++;
                                sizebilist = howmanytosend;
                                sizepclist = howmanytosend;
                                this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = howmanytosend; }));
                                // Each file is stored locally with the current default
                                // TranslatorID before it is sent.
                                InterialFile newFile = FileManager.getInstance().addNewFile(nextFile, TranslationDicManager.DefaultID, "");
                                AddtoBI(newFile);
                            }
                        }
                    }
                }
                else System.Windows.MessageBox.Show("Device not connected", "Open with transfer", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);

                // The panes are reloaded whether or not anything was sent.
                ReloadSourcePCList();
                Listview_PCFile.Items.Refresh();

                Listview_BIFile.Items.Refresh();
            }
        }

        /// <summary>
        /// Saves the marked local files through SaveFileDialog, then clears the marks and reloads
        /// the pane. With no marks only a message is shown; the highlighted row is not used.
        /// </summary>
        private void menu_save(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "Select folder where you want save selected files.";
            if(SelItemPCList.Count==0)
                System.Windows.MessageBox.Show("Please select an item", "Save file", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            else
            {
                SaveFileDialog.getInstance().Save(SelItemPCList);
                SelItemPCList.Clear();
                ReloadSourcePCList();
                Listview_PCFile.Items.Refresh();
            }
        }

        private void menu_translatemode(object sender, RoutedEventArgs e)
        {
            ShowConversionDialog();
        }

        private void menu_exit(object sender, RoutedEventArgs e)
        {
  
            this.Close();
        }

        /// <summary>
        /// Lists the keys handled by Keyboard_Fun and by the panes' PreviewKeyDown handlers.
        /// </summary>
        private void menu_howtouse(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Keyboard shortcuts:\n\nSpacebar - Select\nF2 - Selected Items list\nF3 - Preview\nF5 - Copy\nF8 - Remove\nAlt+Enter - Details", "Help", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }

        private void menu_about(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Copies only marked local files to the clipboard; with none marked nothing happens.
        /// </summary>
        private void CopytoClipboard(object sender, RoutedEventArgs e)
        {
            if (SelItemPCList.Count >= 1)
            {
                ClipboardCopyFromPCFile.getInstance().Copy(SelItemPCList);
            }
        }

        /// <summary>
        /// Pastes files from the clipboard into the local store and reloads the pane. Unlike Ctrl+V
        /// in Listview_PCFile_KeyDown, it does not offer the translate-mode dialog first.
        /// </summary>
        private void PasteFromClipboard(object sender, RoutedEventArgs e)
        {
            ClipboardPastetoPCFileFromExplorer.getInstance().Paste();
            ReloadSourcePCList();
            Listview_PCFile.Items.Refresh();
        }

        /// <summary>
        /// Shows version, serial and free-memory percentage. Before device info has arrived,
        /// deviceInfo is the default instance created with the window.
        /// </summary>
        private void DeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            string availablememory = CheckMemorySpaceInDevice.getInstance().Availablememory();
            System.Windows.MessageBox.Show("Device Info:\nversion: " + deviceInfo.getVersion()
               + "\nS/N: " + deviceInfo.getSerial() + "\n\nAvailable memory: " + availablememory + " %", "Device Info", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }

        /// <summary>
        /// Adds a file from disk to the local store with the current default TranslatorID.
        /// </summary>
        private void AddtoPC(string fileadres)
        {
            // Add on PC
            FileManager.getInstance().addNewFile(fileadres, TranslationDicManager.DefaultID, "");
        }

        /// <summary>
        /// Checks device memory before each send. When memory is full it shows a message and calls
        /// FCPControler.abort instead of sending, so a multi-file batch repeats this check for each
        /// remaining file.
        /// </summary>
        private void AddtoBI(InterialFile file)
        {
            // Send to BI
            if (CheckMemorySpaceInDevice.getInstance().FullUsage() == true)
            {
                System.Windows.MessageBox.Show("Full memory !", "Memory space", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                FCPControler.getInstance().abort();

            }
            else
                FCPControler.getInstance().sendFile(file);
        }

        /// <summary>
        /// Records the file before requesting it, so AddDownloadedFile can match the guid when
        /// et_DownloadFileOK arrives.
        /// </summary>
        private void GetFile(InterialFile file)
        {
            downloaded.Add(file);
            FCPControler.getInstance().downloadFile(file);
        }

        /// <summary>
        /// Linear search by guid that ignores case, so "AB12" matches "ab12". Returns the first
        /// matching index, or -1 when there is none.
        /// </summary>
        private int findFileByGuid(string guid)
        {
            for (int n = 0; n < downloaded.Count; n++)
            {
                if (String.Compare(guid, downloaded[n].getGuid(), true) == 0)
                {
                    return n;
                }
            }
            return -1;
        }

        /// <summary>
        /// Moves a finished download into the local store. An unknown guid is ignored, and because
        /// the entry is removed, a repeated completion for the same guid adds nothing. The pane
        /// reload is queued because this runs inside fcpEvents.
        /// </summary>
        private void AddDownloadedFile(string guid)
        {
            int idx = findFileByGuid(guid);
            if (idx < 0)
            {
                return;
            }
            InterialFile file = downloaded[idx];
            downloaded.RemoveAt(idx);
            // Add on PC
            FileManager.getInstance().addDeviceFile(file);
            this.Dispatcher.BeginInvoke(new Action(() => { ReloadSourcePCList(); }));
            this.Dispatcher.BeginInvoke(new Action(() => { Listview_PCFile.Items.Refresh(); }));
        }

        /// <summary>
        /// Asks the controller to delete a file on the device.
        /// </summary>
        private void deleteDeviceFile(InterialFile file)
        {
            FCPControler.getInstance().deleteFile(file);
        }
              
        /// <summary>
        /// Ends a press in the local pane. It clears sortpc so the next press can start a drag, and
        /// sets mouseup for the mark clearing in the drag handler.
        /// </summary>
        private void Listview_PCFile_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseup = true;
            sortpc = false;
        }

        /// <summary>
        /// Starts a drag of the marked local files when a press begins and a row is highlighted.
        /// One DoDragDrop runs per marked file, each carrying a temporary copy from createTmpFile
        /// as a file-drop list plus the InterialFile itself. Each DoDragDrop blocks until that drop
        /// finishes. clickonpc stays true during these drags, so DropBI treats them as
        /// local-to-device copies and DropPC ignores them.
        /// </summary>
        private void ListBox_PreviewMouseLeftButtonDownPC(object sender, MouseButtonEventArgs e)
        {
            clickonpc = true;
            FrameworkElement EmptySpace = sender as FrameworkElement;
            if (EmptySpace != null)
            {
                if (sortpc == false)
                {
                    if (SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile) != null)
                    {
                        String filepath = PathManager.interialFile(SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile).getGuid());
                        DataObject data = new DataObject();
                        try
                        {
                            foreach (InterialFile itm in SelItemPCList)
                            {
                                string fileresult;
                                fileresult = FileManager.getInstance().createTmpFile(itm);
                                data.SetFileDropList(new System.Collections.Specialized.StringCollection() { fileresult });
                                data.SetData(itm);
                                DragDrop.DoDragDrop(EmptySpace, data, DragDropEffects.Copy);
                            }


                            // Marks are cleared only after a drag has left the local pane and a
                            // mouse-up has been seen; both flags are then reset.
                            if (leavepc==true && mouseup==true)
                            {
                                SelItemPCList.Clear(); 
                                leavepc = false;
                                mouseup = false;
                            }
                        }
                        catch { }
                    }
                    clickonpc = false;
                }
            }
        }
 
        /// <summary>
        /// A right press in one pane clears the other pane's selection; the device pane's handler
        /// below does the reverse.
        /// </summary>
        private void Listview_PCFile_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
                Listview_BIFile.SelectedIndex = -1;
                    
        }

        /// <summary>
        /// Starts a drag from the device pane when a row is highlighted, no sort is pending and at
        /// least one file is marked. The dragged data is the highlighted InterialFile. clickonbi
        /// stays true during the drag, so DropPC treats the drop as a download.
        /// </summary>
        private void ListBox_PreviewMouseLeftButtonDownBI(object sender, MouseButtonEventArgs e)
        {
            clickonbi = true;
            System.Windows.Controls.ListBox ShowList = (System.Windows.Controls.ListBox)sender;
            dragSource = ShowList;
            InterialFile data = (InterialFile)Listview_BIFile.SelectedItem;

            if (data != null)
            {
                if (sortbi == false)
                {
                    if (SelItemBIList.Count != 0)
                        DragDrop.DoDragDrop(dragSource, data, DragDropEffects.Copy);
                    clickonbi = false;
                }
            }
        }

        private void Listview_BIFile_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            
                    Listview_PCFile.SelectedIndex = -1;
               
            
        }


        /// <summary>
        /// Handles drops on the local pane. A drag that started in the device pane and left it
        /// (clickonbi and leavebi) becomes a download through Copy, with currentcolumn forced to 2.
        /// A drop from outside the window (neither click flag set) imports the files, unless the
        /// first file's folder is PathManager's file folder. Extensions are compared
        /// case-sensitively with ".txt" and ".brf", so "a.TXT" is refused. A name already in the
        /// store opens FileExist; otherwise the file is added.
        /// </summary>
        private void DropPC(object sender, System.Windows.DragEventArgs e)
        {
            
            if (clickonbi == true && leavebi == true)
            {
                currentcolumn = 2;
                Copy();
                leavebi = false;
                clickonbi = false;
            }
            else if (clickonpc == false && clickonbi == false)
            {
                string[] fileList = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, false);
                if (fileList != null)
                {
                    if (new FileInfo(fileList[0]).DirectoryName != PathManager.interialFile(""))
                    {
                        if (ShowTranslateModeDialog.getInstance().GetAlways() == true)
                        {
                            ShowConversionDialog();
                        }
                    foreach (var item in fileList)
                    {
                        if (Path.GetExtension(item) != ".txt" && Path.GetExtension(item) != ".brf")
                        {
                            System.Windows.MessageBox.Show(item + " file name extension incorrect!" + "\n\n" + "Accepted file name extensions: .txt or .brf", "Unacceptable file format", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        else if (FileManager.getInstance().checkFileNameExist(Path.GetFileName(item)))
                        {
                            // FileExist gets the clashing file's path and name through static
                            // fields, which are set before the dialog is created.
                            FileExist.fullpath = Path.GetFullPath(item).ToString();
                            FileExist.filename = Path.GetFileName(item).ToString();
                            FileExist fileExist = new FileExist();
                            fileExist.ShowDialog();

                        }
                        else if (!FileManager.getInstance().checkFileNameExist(Path.GetFileName(item)))
                        {
                            AddtoPC(item);
                            ReloadSourcePCList();
                            Listview_PCFile.Items.Refresh();
                        }
                    }
                    ReloadSourcePCList();
                    Listview_PCFile.Items.Refresh();
                }
                }                   
            }
        }

        /// <summary>
        /// Lets DropPC tell that a drag from the device pane has left it.
        /// </summary>
        private void Listview_BIFile_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            leavebi = true;
        }

        /// <summary>
        /// Marks the local drag as having left the pane and reloads the local list.
        /// </summary>
        private void DragLeavePC(object sender, System.Windows.DragEventArgs e)
        {
            leavepc = true;
            ReloadSourcePCList();
            Listview_PCFile.Items.Refresh();
        }

        /// <summary>
        /// Makes the local pane active and restores its last row. Focusable is set to false on each
        /// focus, and only Window_Loaded sets it back to true.
        /// </summary>
        private void Listview_PCFile_GotFocus(object sender, RoutedEventArgs e)
        {
            currentcolumn = 1;
            Listview_PCFile.Focusable = false;
            Listview_PCFile.SelectedIndex = lastSelectedPC;
        }

        /// <summary>
        /// Makes the device pane active and restores lastSelectedBI.
        /// </summary>
        private void Listview_BIFile_GotFocus(object sender, RoutedEventArgs e)
        {
            currentcolumn = 2;
            Listview_BIFile.SelectedIndex = lastSelectedBI;
        }

       /// <summary>
       /// IndexPCItem takes only indexes above 0, while lastSelectedPC follows every change,
       /// including -1.
       /// </summary>
       private void Listview_PCFile_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Listview_PCFile.SelectedIndex > 0)
            {
                IndexPCItem = Listview_PCFile.SelectedIndex;
            }

            lastSelectedPC = Listview_PCFile.SelectedIndex;
        }

       private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
       {

       }

        private void Listview_BIFile_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Listview_BIFile.SelectedIndex > 0)
            {
                IndexBIItem = Listview_BIFile.SelectedIndex;
            }
        }

        /// <summary>
        /// Handles drops on the device pane. A drag that began in the local pane (clickonpc) runs
        /// Copy for the active pane. Files dropped from outside go through three passes, unless the
        /// first comes from PathManager's file folder: report wrong extensions, report names
        /// already stored, then add each remaining file locally and upload it. Example: dropping
        /// a.txt, b.doc and c.brf with c already stored gives one extension message, one name
        /// message and a batch of one.
        /// </summary>
        private void DropBI(object sender, System.Windows.DragEventArgs e)
        {
            Boolean skip = false;
            int howmanytosend = 0;

            if (clickonpc == true)
            {
                   
                   Copy();
                    skip = true;
                    
            }

            string[] fileList = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, false);
            if (fileList != null && skip == false)
            {
                if (new FileInfo(fileList[0]).DirectoryName != PathManager.interialFile(""))
                {
                    if (ShowTranslateModeDialog.getInstance().GetAlways() == true)
                    {
                        ShowConversionDialog();
                    }
                    foreach (var item in fileList)
                    {
                        if (Path.GetExtension(item) != ".txt" && Path.GetExtension(item) != ".brf")
                        {
                            System.Windows.MessageBox.Show(item + " file name extension incorrect!" + "\n\n" + "Accepted file name extensions: .txt or .brf", "Unacceptable file format", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                    }
                    foreach (var item in fileList)
                    {
                        if (Path.GetExtension(item) == ".txt" || Path.GetExtension(item) == ".brf")
                        {
                            if (FileManager.getInstance().checkFileNameExist(Path.GetFileName(item)))
                            {
                                System.Windows.MessageBox.Show("File " + item + " already exists!", "File exist", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            }
                        }
                    }

                    {
                        bool ifcontiue = false;
                        foreach (var item in fileList)
                        {
                            if (Path.GetExtension(item) == ".txt" || Path.GetExtension(item) == ".brf")
                            {
                                if (!FileManager.getInstance().checkFileNameExist(Path.GetFileName(item)))
                                {
                                    // The local pane is not reloaded here; fcpEvents reloads it
                                    // when the upload batch completes.
                                    InterialFile newFile = FileManager.getInstance().addNewFile(item, TranslationDicManager.DefaultID, "");
                                    howmanytosend++;
                                    sizepclist = howmanytosend;
                                    if (ifcontiue == false)
                                    {
                                        ShowCopyDialog();
                                        ifcontiue = true;
                                    }
                                    this.Dispatcher.BeginInvoke(new Action(() => { CopyDialog.HowManyToSent = howmanytosend; }));
                                    AddtoBI(newFile);

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the next press in the device pane start a drag again after a header sort.
        /// </summary>
        private void Listview_BIFile_MouseUp(object sender, MouseButtonEventArgs e)
        {
            sortbi = false;
        }

        /// <summary>
        /// Handles window shortcuts by asking Keyboard.IsKeyDown for each key rather than reading
        /// e.Key. Every branch whose key is currently held runs, in the order written. F3 and F8
        /// pass a file as sender, which Preview and Remove do not read; both act on currentcolumn.
        /// Tab saves the active pane's row and reselects the other pane's saved row.
        /// </summary>
        private void Keyboard_Fun(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ListViewItem Slct_PC = Listview_PCFile.ItemContainerGenerator.ContainerFromItem(Listview_PCFile.SelectedItem) as ListViewItem;
            ListViewItem Slct_BI = Listview_BIFile.ItemContainerGenerator.ContainerFromItem(Listview_BIFile.SelectedItem) as ListViewItem;

            if (Keyboard.IsKeyDown(Key.F2)) //selected items list
            {
                if (currentcolumn == 1)
                {
                    if (SelItemPCList.Count < 1)
                    {
                        System.Windows.MessageBox.Show("No item selected", "Selected items list", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }
                    else if (SelItemPCList.Count >= 1)
                    {
                        Showselecteditems_list window = new Showselecteditems_list();
                        window.Setlist(SelItemPCList);
                        window.ShowDialog();
                    }
                }
                else if (currentcolumn == 2)
                {
                    if (SelItemBIList.Count < 1)
                    {
                        System.Windows.MessageBox.Show("No item selected", "Selected items list", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }
                    else if (SelItemBIList.Count >= 1)
                    {
                        Showselecteditems_list window = new Showselecteditems_list();
                        window.Setlist(SelItemBIList);
                        window.ShowDialog();
                    }
                }
            }

            if (Keyboard.IsKeyDown(Key.F3)) // Preview 
            {
                if (SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile) != null)
                {
                    this.Preview(SingleSelectedItem.getInstance().SelectedItem(Listview_PCFile), e);
                }
            }
                    if (Keyboard.IsKeyDown(Key.F5)) // Copy
                    {
                        Copy();
                    }

                    if (Keyboard.IsKeyDown(Key.F8)) // Delete
                    {
                        Remove(((InterialFile)Listview_PCFile.SelectedItem), e);

                    }


                    // Insert marks the row through SelectItemsForOperations, the same helper Space
                    // uses in the pane handlers.
                    if (Keyboard.IsKeyDown(Key.Insert)) // Select
                    {
                        if (currentcolumn == 1) 
                        {
                            SelectItemsForOperations.getInstance().Select(Listview_PCFile, SelItemPCList);
                        }
                        else if (currentcolumn == 2)
                        {
                            SelectItemsForOperations.getInstance().Select(Listview_BIFile,SelItemBIList);
                        }
                    }

                    if (Keyboard.IsKeyDown(Key.Tab))
                    {
                        if (currentcolumn == 1)                                          
                            {

                              lastSelectedPC = Listview_PCFile.SelectedIndex;  

                               Listview_BIFile.SelectedIndex = lastSelectedBI;                   
                            }                        
                        if (currentcolumn == 2)
                        {
                           

                            lastSelectedBI = Listview_BIFile.SelectedIndex;

                            Listview_PCFile.SelectedIndex = lastSelectedPC;
                           
                        }
                    }

                    // Alt with Enter, on either side, opens details of the highlighted row.
                    if ((Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.Return)) || (Keyboard.IsKeyDown(Key.RightAlt) && Keyboard.IsKeyDown(Key.Return))) //details
                    {                      
                            Details();                   
                    }
          
        }

        /// <summary>
        /// Passes the key name in lower case to FirstLetterNavigation, so Key.A arrives as "a" and
        /// Key.Space as "space", and marks the row on Space.
        /// </summary>
        private void Listview_PCFile_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string key = e.Key.ToString().ToLower();
            FirstLetterNavigation.getInstance().SetFocus(Listview_PCFile, key);

            if (Keyboard.IsKeyDown(Key.Space))
            {
                    SelectItemsForOperations.getInstance().Select(Listview_PCFile, SelItemPCList);
            }
           
        }

        /// <summary>
        /// Same as the local handler, for the device pane and its marks.
        /// </summary>
        private void Listview_BIFile_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string key = e.Key.ToString().ToLower();
            FirstLetterNavigation.getInstance().SetFocus(Listview_BIFile, key);

            if (Keyboard.IsKeyDown(Key.Space))
            {
                SelectItemsForOperations.getInstance().Select(Listview_BIFile, SelItemBIList);
            }
        }

        /// <summary>
        /// Ctrl+V with either Ctrl key pastes files, first offering the translate-mode dialog when
        /// always-ask is on. Ctrl+C copies the marked files.
        /// </summary>
        private void Listview_PCFile_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.V)) || (Keyboard.IsKeyDown(Key.RightCtrl) && Keyboard.IsKeyDown(Key.V)))
            {
                if (ShowTranslateModeDialog.getInstance().GetAlways() == true)
                {
                    ShowConversionDialog();
                }
                ClipboardPastetoPCFileFromExplorer.getInstance().Paste();
                ReloadSourcePCList();
                Listview_PCFile.Items.Refresh();
            }
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.C)) || (Keyboard.IsKeyDown(Key.RightCtrl) && Keyboard.IsKeyDown(Key.C)))
            {
                if (SelItemPCList.Count >= 1)
                ClipboardCopyFromPCFile.getInstance().Copy(SelItemPCList);
            }
                    
        }
       
        /// <summary>
        /// Connects on the last port reported by deviceStateEvent and disables the button at once.
        /// The connect controls are changed again by fcpEvents and the connection handlers.
        /// </summary>
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            ConnectionControler.getInstance().manualConnect(portName);
            connect_btn.IsEnabled = false;
            Listview_PCFile.SelectedIndex = lastSelectedPC;
            connect_btn.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Closes the connection and blanks the device info labels; the buttons and the device pane
        /// are not touched here.
        /// </summary>
        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            ConnectionControler.getInstance().manualClose();
            devicever_lbl.Dispatcher.BeginInvoke(
                    new Action(() => { devicever_lbl.Content = ""; }));
            devicesn_lbl.Dispatcher.BeginInvoke(
                    new Action(() => { devicesn_lbl.Content = ""; }));
            deviceinfo_lbl.Dispatcher.BeginInvoke(
                    new Action(() => { deviceinfo_lbl.Content = ""; }));
        }

        /// <summary>
        /// Asks before closing. Answering No cancels the close, while Yes lets it proceed to
        /// Window_Closed, which shuts the application down.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Are you sure ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.No)
            {
                base.OnClosing(e);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Command handlers that connect or disconnect like the buttons, without the button and
        /// label updates that Connect_Click and Disconnect_Click make.
        /// </summary>
        public void FirstMethod(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ConnectionControler.getInstance().manualConnect(portName);
        }

        public void SecondMethod(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ConnectionControler.getInstance().manualClose();
        }
}
}
