/*
 * Starts the program once for the "program" collection, in the order MainWindow uses: a fresh temp
 * XDG_CONFIG_HOME, the shipped tables copied into PathManager's table folders, then PathManager,
 * DBManager, TranslationDicManager, FileManager loaded from the database, ConnectionControler and
 * FCPControler. Library events go through fcpEvents, which forwards each one to
 * ConnectionControler, asks for the next step and only then records the event. Tests poll these
 * records with WaitFor. Events and connection states arrive from other threads, so every access
 * takes a lock, and test parallelisation is turned off for the whole assembly because all tests
 * share these singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FCPLibrary;
using MelleZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelleZo.Tests
{
    /// <summary>
    /// The program started as MainWindow.Window_Loaded starts it, its library events handled as
    /// MainWindow.fcpEvents handles them. Its folders live in a fresh XDG_CONFIG_HOME, its tables
    /// where PathManager looks for them.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// Appended from event threads and read by tests, so they are always used under their own
        /// lock.
        /// </summary>
        private readonly List<FCPEvent> events = new List<FCPEvent>();
        private readonly List<bool> connectionStates = new List<bool>();
        /// <summary>
        /// Files whose download was asked for, held until their download-OK event arrives.
        /// </summary>
        private readonly List<InterialFile> downloaded = new List<InterialFile>();

        /// <summary>
        /// The file list FCPControler reports right after init.
        /// </summary>
        internal List<InterialFile> ListAtStart;

        public ProgramFixture()
        {
            string config = Directory.CreateTempSubdirectory("mellezo").FullName;
            // Set before any PathManager call, so the database, file and table folders all resolve
            // inside the new temp folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            copyTables("cb", Path.GetDirectoryName(PathManager.computerTable("List.xml")));
            copyTables("db", Path.GetDirectoryName(PathManager.DuxburyTable("List.xml")));

            PathManager.init();
            DBManager.getInstance().init();
            TranslationDicManager.getInstance().init();
            List<InterialFile> list = DBManager.getInstance().getFileList();
            // FileManager needs the database's rows, so DBManager must be initialised first.
            FileManager.getInstance().init(list);

            ConnectionControler.getInstance().init();
            ConnectionControler.getInstance().connectionStateEvent += state => { lock (connectionStates) connectionStates.Add(state); };

            // Subscribed before init, so any event that init raises already reaches the handler.
            FCPControler.getInstance().fcpLibEvnet += fcpEvents;
            FCPControler.getInstance().init();
            ListAtStart = FCPControler.getInstance().getFileListResult();

            TmpDirClear.Clear();
        }

        private static void copyTables(string method, string target)
        {
            Directory.CreateDirectory(target);
            // Copies each file from the build output's Tables/<method> folder, overwriting any
            // copy already there.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Tables", method)))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
        }

        private void fcpEvents(FCPEvent fcp_event)
        {
            // ConnectionControler sees every event before the switch asks for the next step.
            ConnectionControler.getInstance().fcpAction(fcp_event);

            switch (fcp_event.Type)
            {
                case FCPEvent.EventType.et_StartFCPOK:
                    // Chain after the port opens: device info, then the file list once device info
                    // has either succeeded or failed.
                    FCPControler.getInstance().getDeviceInfoData();
                    break;
                case FCPEvent.EventType.et_GetDeviceInfoOK:
                case FCPEvent.EventType.et_GetDeficeInfoError:
                    FCPControler.getInstance().getFileList();
                    break;
                case FCPEvent.EventType.et_DownloadFileOK:
                    // lastDownloadedGuid is read when the event is handled, and picks the file out
                    // of the pending downloads.
                    addDownloadedFile(FCPControler.getInstance().lastDownloadedGuid);
                    break;
                case FCPEvent.EventType.et_Aborted:
                    FCPControler.getInstance().getFileList();
                    FCPControler.getInstance().getFileList();
                    break;
            }
            // Seen by the tests once handled, as the window would have handled it.
            lock (events) events.Add(fcp_event);
        }

        /// <summary>MainWindow.GetFile: the file is kept until its download event.</summary>
        internal void GetFile(InterialFile file)
        {
            // Added before the download starts, so the OK event always finds the file waiting.
            lock (downloaded) downloaded.Add(file);
            FCPControler.getInstance().downloadFile(file);
        }

        private void addDownloadedFile(string guid)
        {
            InterialFile file;
            lock (downloaded)
            {
                // The GUID comparison ignores case. An unknown GUID gives null, which Remove
                // ignores, and nothing is added to the library.
                file = downloaded.Find(f => string.Compare(guid, f.getGuid(), true) == 0);
                downloaded.Remove(file);
            }
            if (file != null)
                FileManager.getInstance().addDeviceFile(file);
        }

        internal List<FCPEvent> Events
        {
            // Returns a copy taken under the lock, so callers can enumerate it while events keep
            // arriving.
            get { lock (events) return events.ToList(); }
        }

        internal int Count(FCPEvent.EventType type)
        {
            return Events.Count(e => e.Type == type);
        }

        internal List<bool> ConnectionStates
        {
            get { lock (connectionStates) return connectionStates.ToList(); }
        }

        internal void ClearEvents()
        {
            lock (events) events.Clear();
            lock (connectionStates) connectionStates.Clear();
        }

        /// <summary>
        /// Checks the condition every 10 ms and fails the test once the deadline passes. A
        /// condition that is already true returns at once.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(10);
            }
        }

        internal void WaitFor(FCPEvent.EventType type, int count = 1)
        {
            // Counts with >=, so events of the same type recorded earlier also count. Connect
            // clears the records first for that reason.
            WaitFor(() => Count(type) >= count);
        }

        /// <summary>Connect_Click with the stand-in's port, up to the first listing.</summary>
        internal void Connect(ReaderStandIn.StandInReader reader)
        {
            // Clearing first means the wait only counts the listing produced by this connection.
            ClearEvents();
            ConnectionControler.getInstance().manualConnect(reader.PortName);
            WaitFor(FCPEvent.EventType.et_GetFileListOK);
        }

        /// <summary>Disconnect_Click, up to the port closing.</summary>
        internal void Disconnect()
        {
            ConnectionControler.getInstance().manualClose();
            WaitFor(FCPEvent.EventType.et_PortDisconnected);
        }

        /// <summary>A text file outside the library, as the user picks one.</summary>
        internal static string SourceFile(string name, string text)
        {
            // A new temp folder for each call, so the same name can be written twice without a
            // clash.
            string path = Path.Combine(Directory.CreateTempSubdirectory("source").FullName, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            // Closes the reader connection once, after every test in the collection has run.
            ConnectionControler.getInstance().close();
        }
    }

    /// <summary>
    /// Binds the name "program" to one shared ProgramFixture instance for every class marked with
    /// that collection.
    /// </summary>
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
