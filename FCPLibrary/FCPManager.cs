/*
 * Exposes blocking device commands over a serial port by wiring together PortManager, StateClass,
 * DataSender and DataProcessor. Each command method asks StateClass.setAction to take the command,
 * sends the frame through DataSender, and blocks on a StateClass wait with a timeout. It then
 * calls DataProcessor.clearAfterTimeOut if the wait forced it, and returns 0 on success or 1
 * otherwise. Incoming bytes go the other way: PortManager raises newIncommingData, incommingData
 * passes them to DataProcessor, and results are read from DataProcessor after the wait. Progress
 * and state changes reach callers through three events, and any exception a subscriber throws is
 * swallowed.
 */
using System;
using System.Collections.Generic;

namespace FCPLibrary
{
    public class FCPManager
    {
        private DataSender dataSender;
        private DataProcessor dataProcessor;
        private PortManager portManager = new PortManager();
        private StateClass stateClass = new StateClass();

        //timeout
        private const int Minute = 60 * 1000;

        int id;

        /// <summary>
        /// Starts with no path and not running, so log calls write nothing until startLog supplies
        /// a path.
        /// </summary>
        MainLog mainLog = new MainLog("");

        public delegate void FCPEventDel(FCPEvent fcp_event);
        public delegate void UploadProcessCont(int index, int size);
        public delegate void DownloadProcessCont(int index, int size);
        public event FCPEventDel fcpEvent;
        public event UploadProcessCont UploadProcessContEvent;
        public event DownloadProcessCont DownloadProcessContEvent;

        /// <summary>
        /// Relays StateClass upload progress to UploadProcessContEvent; an exception thrown by a
        /// subscriber is caught and dropped, so it never propagates back into StateClass.
        /// </summary>
        void uploadProcess(int index, int size)
        {
            try
            {
                UploadProcessContEvent?.Invoke(index, size);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The same relay for download progress.
        /// </summary>
        void downloadProcess(int index, int size)
        {
            try
            {
                DownloadProcessContEvent?.Invoke(index, size);
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Turns a DataProcessor action report into an et_dpFeedback event with id 0 and a text
        /// built from the command and the error number.
        /// </summary>
        void dpFeedback(CommandState state, int error)
        {
            String err = state.commad.ToString() + " error : " + error.ToString();
            FCPEvent fcp_event = new FCPEvent(FCPEvent.EventType.et_dpFeedback, 0, err);
            try
            {
                fcpEvent?.Invoke(fcp_event);
            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Order matters: DataProcessor takes the DataSender, so the sender is built first, and all
        /// handlers are attached before any port can be opened through OpenConnection.
        /// </summary>
        public FCPManager(int id)
        {
            dataSender = new DataSender(portManager, stateClass); 
            dataProcessor = new DataProcessor(stateClass, dataSender);
            dataProcessor.setLog(mainLog);
            stateClass.setDataSender(dataSender);


            portManager.newIncommingData += this.incommingData;
            portManager.stateInformation += this.stateInfo;
            portManager.setLog(mainLog);

            dataProcessor.actionPerformed += this.dpFeedback;
            stateClass.uploadProcessEvent += uploadProcess;
            stateClass.downloadProcessEvent += downloadProcess;

            stateClass.setLog(mainLog);


            this.id = id;
        }
        public void startLog(String path)
        {
            mainLog.setPath(path);
            mainLog.startLog();
        }
        public void log(string text)
        {
            mainLog.log(text);
        }
        public void log(string text, int nb, Exception exception)
        {
            mainLog.log(text, nb, exception);
        }

        /// <summary>
        /// prepareAbort runs before the flag is raised. StateClass.Abort then stays true only while
        /// this thread sleeps for about 100 ms and is cleared again, so any code that polls the
        /// flag sees it only inside that window.
        /// </summary>
        public void abort()
        {
            dataProcessor.prepareAbort();
            stateClass.Abort = true;
            System.Threading.Thread.Sleep(100);
            stateClass.Abort = false;

        }
        /// <summary>
        /// Metoda służaca do połączenia z urządzeniem poprzez port szeregowy com.
        /// </summary>
        /// <param name="port">Nazwa portu szeregwo do otwarcia</param>
        /// <returns>0 : gdy udało sie otworzyc port, 1 gdy nie udało sie otworzyć portu</returns>
        public int OpenConnection(String port)
        {

            // openPort signals failure with -1; any other value counts as success.
            int result = portManager.openPort(port);

            if (result == -1)
            {
                FCPEvent fcp_event = new FCPEvent(FCPEvent.EventType.et_PortOpenError, 0, "Port opened error");
                try
                {
                    fcpEvent?.Invoke(fcp_event);
                }
                catch (Exception ex)
                {

                }
                stateClass.setPortConnected(false);
                return 1;
            }
            else
            {
                FCPEvent fcp_event = new FCPEvent(FCPEvent.EventType.et_PortConnected, 0, "Port Opened");
                // On success the flag is set before the event fires, so handlers already see the
                // port as connected.
                stateClass.setPortConnected(true);
                try
                {
                    fcpEvent?.Invoke(fcp_event);
                }
                catch (Exception ex)
                {

                }
                return 0;
            }
        }
        /// <summary>
        /// Metoda służaca do zamknięcia połaczenia z portem szeregowym.
        /// </summary>
        /// <returns>zawsze 0</returns>
        public int CloseConnection()
        {
            // The connected flag is not changed here; in this class only OpenConnection and
            // stateInfo call setPortConnected.
            portManager.closePort();
            return 0;
        }
        /// <summary>
        /// The pattern shared by the command methods: if setAction refuses the command, return 1 at
        /// once without sending. Otherwise send, wait up to wait (default 60000, the Minute
        /// constant), and return 1 if the wait fails or reports a status above 0, else 0.
        /// </summary>
        public int StartFCP(int wait=Minute)
        {
            int status = 0;
            bool forceWait = false;

            if(stateClass.setAction(new CommandState(CommandState.Commad.STARTFCP), true))
            {
                // sendStartCommandBL14 also calls stateClass.setRespond right after writing the
                // frame.
                dataSender.sendStartCommandBL14();
            }
            else
            {
                return 1;
            }

            bool result = stateClass.waitForAction(wait, ref status, ref forceWait);

            // clearAfterTimeOut runs whenever the wait sets forceWait, whatever result the wait
            // returned.
            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

            if((!result)||(status > 0))
            {
                return 1;
            }
           
            return 0;
        }
        public int StopFCP(int wait = Minute)
        {
            int status = 0;
            bool forceWait = false;

            if (stateClass.setAction(new CommandState(CommandState.Commad.CLSSTT), true))
            {
                dataSender.sendCLSSTT();
            }
            else
            {
                return 1;
            }

            bool result = stateClass.waitForAction(wait, ref status, ref forceWait);

            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }
            if ((!result) || (status > 0))
            {
                return 1;
            }

            return 0;
        }
        public int CheckState(int wait = Minute)
        {
            int status = 0;
            bool forceWait = false;

            if (stateClass.setAction(new CommandState(CommandState.Commad.CHKSTT), true))
            {
                dataSender.sendCHKSTT();
            }
            else
            {
                return 1;
            }

            bool result = stateClass.waitForAction(wait, ref status, ref forceWait);

            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

            if ((!result) || (status > 0))
            {
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// info is never null on return: it is an empty DeviceInfo if the command is refused, and
        /// otherwise a copy of whatever DataProcessor holds, even when the wait failed.
        /// </summary>
        public int GetDeviceInfo( out DeviceInfo info, int wait = Minute)
        {
            int status = 0;
            info = new DeviceInfo();
            bool forceWait = false;

            if (stateClass.setAction(new CommandState(CommandState.Commad.CHKSER), true))
            {
                dataSender.sendCHKSER();
            }
            else
            {
                return 1;
            }

            bool result = stateClass.waitForAction(wait, ref status, ref forceWait);

            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

            info = new DeviceInfo(dataProcessor.getDeviceInfo());
            if ((!result) || (status > 0))
            {
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// The list is filled from DataProcessor even on failure, so a caller may get a partial or
        /// stale list together with return 1; the FileInf entries are shared references, not
        /// copies.
        /// </summary>
        public int GetFileList(out List<FileInf> list, int wait = Minute)
        {

            list = new List<FileInf>();

            int status = 0;
            bool forceWait = false;
            bool result;
            if (stateClass.setAction(new CommandState(CommandState.Commad.GETLST), true))
            {
                dataSender.sendGETLST();
            }
            else
            {
                return 1;
            }

            result = stateClass.waitForAction(wait, ref status, ref forceWait);

            if(forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

            List<FileInf> listFile = dataProcessor.getFiles();

            for (int i = 0; i < listFile.Count; i++)
            {
                list.Add(listFile[i]);
            }

            if ((!result) || (status > 0))
            {
                return 1;
            }           

            return 0;
        }

        public int GetFileLongList(out List<FileInf> list, int wait = Minute)
        {
            list = new List<FileInf>();

            int status = 0;
            bool forceWait = false;
            if (stateClass.setAction(new CommandState(CommandState.Commad.GETLLT), true))
            {
                dataSender.sendGETLLT();
            }
            else
            {
                return 1;
            }

            bool result = stateClass.waitForAction(wait, ref status, ref forceWait);

            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

            List<FileInf> listFile = dataProcessor.getFiles();
            // A null from getFiles yields an empty list here.
            if (listFile != null)
            {
                for (int i = 0; i < listFile.Count; i++)
                {
                    list.Add(listFile[i]);
                }
            }

            if ((!result) || (status > 0))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// fileContent is null only when the command is refused; after a wait it is whatever
        /// getFileContent returns, including after a timeout.
        /// </summary>
        public int GetFile(byte[] guid, out byte[] fileContent, int wait = Minute)
        {
            int status = 0;
            bool forceWait = false;
            if (stateClass.setAction(new CommandState(CommandState.Commad.GETFIL), true))
            {
                dataSender.sendGETFIL(guid);
            }
            else
            {
                fileContent = null;
                return 1;
            }

            bool result = stateClass.waitForActionDownload(wait, ref status, ref forceWait);

            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

           
            fileContent = dataProcessor.getFileContent();

            if ((!result) || (status > 0))
            {
                return 1;
            }

            return 0;
        }

        public int SetFile(FileInf fileInfo, byte[] fileContent, int wait = Minute)
        {
            // The array is wrapped by reference, not copied, so changes the caller makes to
            // fileContent during the upload are visible through content.
            FileContent content = new FileContent(fileContent);


            int status = 0;
            bool forceWait = false;
            if (stateClass.setAction(new CommandState(CommandState.Commad.SETFIL), true))
            {
                // Handed over only once this upload holds the slot, so a running one keeps its own.
                dataProcessor.setFileToSend(content);
                // The announced size is fileContent.Length, which sendSETFIL writes as eight hex
                // digits.
                dataSender.sendSETFIL(fileInfo, fileContent.Length);
            }
            else
            {
                return 1;
            }

            bool result = stateClass.waitForActionUpload(wait, ref status, ref forceWait);

            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

            if ((!result) || (status > 0))
            {
                return 1;
            }

            return 0;

        }

        public int ChangeFileInfo(FileInf fileInfo, int wait = Minute)
        {
            int status = 0;
            bool forceWait = false;
            if (stateClass.setAction(new CommandState(CommandState.Commad.CHNFIL), true))
            {
                dataSender.sendCHNFIL(fileInfo);
            }
            else
            {
                return 1;
            }

            bool result = stateClass.waitForAction(wait, ref status, ref forceWait);

            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

            if ((!result) || (status > 0))
            {
                return 1;
            }

            return 0;

        }

        public int DeleteFile(byte[] guid, int wait = Minute)
        {
            int status = 0;
            bool forceWait = false;
            if (stateClass.setAction(new CommandState(CommandState.Commad.DELFIL), true))
            {
                dataSender.sendDELFIL(guid);
            }
            else
            {
                return 1;
            }

            bool result = stateClass.waitForAction(wait, ref status, ref forceWait);

            if (forceWait)
            {
                dataProcessor.clearAfterTimeOut();
            }

            if ((!result) || (status > 0))
            {
                return 1;
            }

            return 0;
        }

        public void incommingData(byte[] data)
        {
            if (dataProcessor.processData(data))
            {
                portManager.portCloseByDevice();
            }
        }
        /// <summary>
        /// Forwards PortManager state events to subscribers first, then clears the connected flag
        /// on a disconnect or open error, so handlers run while StateClass still reports the
        /// earlier state.
        /// </summary>
        public void stateInfo(FCPEvent fcp_event)
        {
            try
            {
                fcpEvent?.Invoke(fcp_event);
            }
            catch (Exception ex)
            {

            }

            if (fcp_event.Type == FCPEvent.EventType.et_PortDisconnected || fcp_event.Type == FCPEvent.EventType.et_PortOpenError)
            {
                stateClass.setPortConnected(false);
            }
        }
    }
}
