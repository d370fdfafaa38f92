/*
 * Runs every call to FCPLibrary's FCPManager on one background thread and reports the outcomes as
 * FCPEvent notifications. The public action methods only append an FCPAction to a locked list.
 * threadFunction takes the head of that list and hands it to run, which treats a library result of
 * 0 as success and raises the matching OK or error event. Results that callers read afterwards,
 * the device info and the converted file listing, are stored in fields before their event is
 * raised. The class also finds serial port names in the Windows registry and passes on the
 * library's own events and progress reports. Actions wait in the queue until init has started the
 * worker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FCPLibrary;
using Microsoft.Win32;

namespace MelleZo
{
    /// <summary>
    /// The window's one link to FCPLibrary. Device actions are only queued here; a worker thread
    /// runs them one at a time, in order, and every result is raised through fcpLibEvnet.
    /// </summary>
    class FCPControler
    {
        /// <summary>
        /// Created when the class is first used, and the constructor is private, so getInstance
        /// hands out this one object and the library wiring happens once.
        /// </summary>
        static FCPControler _instance = new FCPControler();

        public delegate void FCPLibEventDel(FCPEvent fcp_event);
        /// <summary>
        /// Raised on the worker thread for action results, on the caller's thread by abort, and on
        /// whatever thread the library uses for its own events, so UI handlers have to marshal to
        /// their dispatcher.
        /// </summary>
        public event FCPLibEventDel fcpLibEvnet;

        /// <summary>
        /// index and size are passed on from the library unchanged; count is the queue length at
        /// the moment of the report.
        /// </summary>
        public delegate void ProcessDel(int index, int size, int count);
        public event ProcessDel UploadProcessEvent;
        public event ProcessDel DownloadProcessEvent;

        /// <summary>
        /// Guid of the last file whose download succeeded; set before et_DownloadFileOK is raised.
        /// </summary>
        public string lastDownloadedGuid = "";

        private FCPManager fcpManager = new FCPManager(0);
        /// <summary>
        /// Guarded by _sync; the worker removes an action before running it, so the running action
        /// is never in this list.
        /// </summary>
        private List<FCPAction> actions = new List<FCPAction>();
        private object _sync = new object();

        private Thread thread = null;
        /// <summary>
        /// Checked once per worker pass; after it is set, the loop ends once the current action and
        /// sleep are done.
        /// </summary>
        private bool finishTread = false;

        /// <summary>
        /// Replaced by every device-info action, whether it succeeded or not, and returned as is by
        /// getDeviceInfo.
        /// </summary>
        private DeviceInfo deviceInfo = new DeviceInfo();
        /// <summary>
        /// Each successful listing assigns a new list and never modifies the old one, so a list a
        /// caller already holds keeps its old contents.
        /// </summary>
        private List<InterialFile> fileListResult = new List<InterialFile>();

        public static FCPControler getInstance()
        {
            if (_instance == null)
            {
                _instance = new FCPControler();
            }
            return _instance;
        }

        /// <summary>
        /// The library's own events are handed on as they come; progress carries, as its count,
        /// the actions still queued.
        /// </summary>
        FCPControler()
        {
            fcpManager.fcpEvent += raise;
            // The running transfer has already left the queue, so a count of 0 means it is the
            // last one queued.
            fcpManager.UploadProcessContEvent += (index, size) => UploadProcessEvent?.Invoke(index, size, actions.Count);
            fcpManager.DownloadProcessContEvent += (index, size) => DownloadProcessEvent?.Invoke(index, size, actions.Count);
        }

        public static string[] getPortNames()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Port names of the USB serial devices with the given vendor and product id, read from the
        /// device registry. Empty when there is none or the registry can't be read.
        /// </summary>
        public static List<string> ComPortNames(string VID, string PID)
        {
            List<string> comports = new List<string>();
            // With VID "0403" and PID "6001" this matches a device key such as VID_0403&PID_6001,
            // in any letter case; the '.' accepts any one separator character.
            Regex re = new Regex(String.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);

            try
            {
                RegistryKey enumKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
                // If the Enum key can't be opened, enumKey is null and this throws, which the
                // empty catch turns into an empty list; a later exception also ends the walk, but
                // the ports already found are still returned.
                foreach (string bus in enumKey.GetSubKeyNames())
                {
                    RegistryKey busKey = enumKey.OpenSubKey(bus);
                    foreach (string device in busKey.GetSubKeyNames())
                    {
                        if (!re.Match(device).Success)
                            continue;

                        RegistryKey deviceKey = busKey.OpenSubKey(device);
                        foreach (string instance in deviceKey.GetSubKeyNames())
                        {
                            // An instance without a Device Parameters subkey gives null here, and
                            // the ?. and null check skip it.
                            RegistryKey parameters = deviceKey.OpenSubKey(instance).OpenSubKey("Device Parameters");
                            string portName = parameters?.GetValue("PortName") as string;
                            if (portName != null)
                                comports.Add(portName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return comports;
        }

        /// <summary>
        /// Starts the library log and the worker that runs the queued actions.
        /// </summary>
        public void init()
        {
            fcpManager.startLog(PathManager.LogFilePath());

            finishTread = false;
            // Each call starts one more worker; close only sets the flag and never joins the
            // thread.
            thread = new Thread(new ThreadStart(threadFunction));
            thread.Start();
        }

        public void close()
        {
            // An action already running still completes, and its event can arrive after close
            // returns.
            finishTread = true;
        }

        public void log(string text)
        {
            fcpManager.log(text);
        }

        public void log(string text, int nb, Exception exception)
        {
            fcpManager.log(text, nb, exception);
        }

        ///////////////////
        //--   Actions --
        /// /////////////////

        private void queue(FCPAction action)
        {
            lock (_sync)
            {
                // Nothing runs here: the caller returns at once, and the outcome arrives later as
                // an event.
                actions.Add(action);
            }
        }

        public void openPort(string port)
        {
            queue(new FCPAction(FCPAction.ActionType.at_OpenPort, port));
        }

        public void closePort()
        {
            queue(new FCPAction(FCPAction.ActionType.at_ClosePort));
        }

        public void startFCP()
        {
            queue(new FCPAction(FCPAction.ActionType.at_OpenFCP));
        }

        public void closeFCP()
        {
            queue(new FCPAction(FCPAction.ActionType.at_CloseFCP));
        }

        public void getDeviceInfoData()
        {
            queue(new FCPAction(FCPAction.ActionType.at_GetDeviceInfo));
        }

        public void getFileList()
        {
            queue(new FCPAction(FCPAction.ActionType.at_GetFileListLong));
        }

        public void sendFile(InterialFile file)
        {
            queue(new FCPAction(FCPAction.ActionType.at_Upload) { File = file });
        }

        public void downloadFile(InterialFile file)
        {
            queue(new FCPAction(FCPAction.ActionType.at_Download) { File = file });
        }

        public void deleteFile(InterialFile file)
        {
            queue(new FCPAction(FCPAction.ActionType.at_Delete) { File = file });
        }

        /// <summary>
        /// Drops the transfers still queued, stops the one running, and raises et_Aborted.
        /// </summary>
        public void abort()
        {
            lock (_sync)
            {
                // Port, FCP, device-info, listing and delete actions stay queued and still run.
                actions.RemoveAll(a => a.Type == FCPAction.ActionType.at_Upload || a.Type == FCPAction.ActionType.at_Download);
            }
            // Stops the transfer the worker is running, if there is one; that transfer then
            // reports its own error event from the worker.
            fcpManager.abort();
            // Raised on the caller's thread, not the worker.
            raise(FCPEvent.EventType.et_Aborted, "Aborted");
        }

        public DeviceInfo getDeviceInfo()
        {
            return deviceInfo;
        }

        /// <summary>
        /// The reader's files from the last successful listing; empty before any.
        /// </summary>
        public List<InterialFile> getFileListResult()
        {
            return fileListResult;
        }

        private void raise(FCPEvent.EventType type, string description)
        {
            raise(new FCPEvent(type, 0, description));
        }

        private void raise(FCPEvent fcp_event)
        {
            try
            {
                // A handler that throws is logged, so the exception does not escape into the
                // worker loop or the library's callback.
                fcpLibEvnet?.Invoke(fcp_event);
            }
            catch (Exception e)
            {
                // The numbers tell the log entries apart: 0 for a handler, 1 for a listing entry,
                // 2 for an upload, 3 for the worker loop and 4 for a download.
                log("FCC", 0, e);
            }
        }

        /// <summary>
        /// The reader's record of a file, as sendFile sends it and a listing returns it.
        /// </summary>
        private InterialFile toInterialFile(FileInf info)
        {
            // The same number that an upload writes through TranslatorID.toNumber.
            TranslatorID translatorID = new TranslatorID(info.TranslateId);
            // A file whose method isn't installed here is still listed, without a name.
            string name = "";
            IBackTranslator backTranslator = BackTranslatorBuilder.getInstance().GetBackTranslator(translatorID);
            if (backTranslator != null)
            {
                // The readable name comes from back-translating the raw Braille bytes, and
                // info.Name is also kept as the Braille name.
                name = backTranslator.translateBraille(info.Name);
                backTranslator.close();
            }

            // Date holds 19 ASCII bytes such as 2025-06-07 08:09:10. Any other form throws, and
            // the listing loop then logs the entry and leaves it out.
            DateTime date = DateTime.ParseExact(Encoding.ASCII.GetString(info.Date), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return new InterialFile(info.GUID, name, info.Name, translatorID, date, info.Size, info.Status);
        }

        private void run(FCPAction action)
        {
            switch (action.Type)
            {
                case FCPAction.ActionType.at_OpenPort:
                    // Opening and closing the port raise nothing here; any port event comes from
                    // the library through the forwarding set up in the constructor.
                    fcpManager.OpenConnection(action.Text);
                    break;

                case FCPAction.ActionType.at_ClosePort:
                    fcpManager.CloseConnection();
                    break;

                case FCPAction.ActionType.at_OpenFCP:
                    // Any result other than 0 gives the error event; neither event carries a
                    // description.
                    raise(fcpManager.StartFCP() == 0 ? FCPEvent.EventType.et_StartFCPOK : FCPEvent.EventType.et_StartFCPError, "");
                    break;

                case FCPAction.ActionType.at_CloseFCP:
                    raise(fcpManager.StopFCP() == 0 ? FCPEvent.EventType.et_StopFCPOK : FCPEvent.EventType.et_StopFCPError, "");
                    break;

                case FCPAction.ActionType.at_GetDeviceInfo:
                    {
                        DeviceInfo info;
                        int result = fcpManager.GetDeviceInfo(out info);
                        deviceInfo = info;
                        raise(result == 0 ? FCPEvent.EventType.et_GetDeviceInfoOK : FCPEvent.EventType.et_GetDeficeInfoError, "");
                    }
                    break;

                case FCPAction.ActionType.at_GetFileListLong:
                    {
                        List<FileInf> list;
                        // On failure fileListResult keeps the previous listing.
                        if (fcpManager.GetFileLongList(out list) != 0)
                        {
                            raise(FCPEvent.EventType.et_GetFileListError, "");
                            break;
                        }

                        List<InterialFile> files = new List<InterialFile>();
                        foreach (FileInf info in list)
                        {
                            try
                            {
                                // A failing entry is dropped with log code 1, so one unreadable
                                // date does not fail the whole listing.
                                files.Add(toInterialFile(info));
                            }
                            catch (Exception e)
                            {
                                log("FCC", 1, e);
                            }
                        }
                        // Stored before the OK event, so a handler that calls getFileListResult
                        // sees the new list.
                        fileListResult = files;
                        raise(FCPEvent.EventType.et_GetFileListOK, "");
                    }
                    break;

                case FCPAction.ActionType.at_Upload:
                    {
                        InterialFile file = action.File;
                        // Starts nonzero, so an exception before or inside SetFile ends in
                        // et_UploadFileError.
                        int result = 1;
                        try
                        {
                            FileInf info = new FileInf();
                            info.GUID = file.getGuidArray();
                            info.Date = file.getChangeDateArray();
                            info.Status = file.getStatus();
                            info.TranslateId = file.getTranslatorID().toNumber();
                            info.Name = file.getTranslatedNameArray();
                            // The cast keeps only the low 8 bits of the Braille name's length, so
                            // a 300-byte name would give 44.
                            info.NameSize = (byte)info.Name.Length;

                            // Sends the translated content saved under the file's guid. If that
                            // file is missing, ReadAllBytes throws and the upload is reported as
                            // failed.
                            result = fcpManager.SetFile(info, File.ReadAllBytes(PathManager.translatedFile(file.getGuid())));
                        }
                        catch (Exception e)
                        {
                            log("FCC", 2, e);
                        }
                        raise(result == 0 ? FCPEvent.EventType.et_UploadFileOK : FCPEvent.EventType.et_UploadFileError, file.Name);
                    }
                    break;

                case FCPAction.ActionType.at_Download:
                    {
                        InterialFile file = action.File;
                        bool downloaded = false;
                        try
                        {
                            byte[] content;
                            if (fcpManager.GetFile(file.getGuidArray(), out content) == 0)
                            {
                                // FileManager.addDeviceFile reads the reader's copy from here.
                                File.WriteAllBytes(PathManager.tmpFile(file.getGuid()), content);
                                lastDownloadedGuid = file.getGuid();
                                downloaded = true;
                            }
                        }
                        catch (Exception e)
                        {
                            log("FCC", 4, e);
                        }
                        raise(downloaded ? FCPEvent.EventType.et_DownloadFileOK : FCPEvent.EventType.et_DownloadFileError, file.Name);
                    }
                    break;

                case FCPAction.ActionType.at_Delete:
                    // As with uploads and downloads, the description is the file's Name, so
                    // handlers can tell which file the result is for.
                    raise(fcpManager.DeleteFile(action.File.getGuidArray()) == 0 ? FCPEvent.EventType.et_DeleteFileOK : FCPEvent.EventType.et_DeleteFileError, action.File.Name);
                    break;
            }
        }

        /// <summary>
        /// Polls the queue every 10 ms. An action is run after one pass at the head of the queue,
        /// unless abort has dropped it meanwhile.
        /// </summary>
        private void threadFunction()
        {
            while (!finishTread)
            {
                FCPAction action = null;
                lock (_sync)
                {
                    if (actions.Count > 0)
                        action = actions[0];
                }

                // The sleep also runs when an action was found, which gives abort time to remove
                // it before it starts; with an empty queue it is simply the poll interval.
                Thread.Sleep(10);

                if (action == null)
                    continue;

                // abort may have dropped it meanwhile.
                lock (_sync)
                {
                    if (!actions.Remove(action))
                        continue;
                }

                try
                {
                    // run already catches failures in transfers; this catch keeps any other
                    // failure from ending the worker thread.
                    run(action);
                }
                catch (Exception e)
                {
                    log("FCC", 3, e);
                }
            }
        }
    }
}
