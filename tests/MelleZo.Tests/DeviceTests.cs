/*
 * End-to-end tests that drive the FCPControler singleton against a StandInReader over a
 * pseudo-terminal, all sharing one ProgramFixture. xUnit does not run the tests of one collection
 * in parallel, which matters because the controller and FileManager are shared singletons. Each
 * test builds a reader and connects it through the fixture. It then queues actions and blocks in
 * program.WaitFor until the expected FCPEvent is raised, and checks the controller's stored
 * results, the reader's held files or the local library. Each test disconnects at the end, and
 * held files get fresh guids, so tests do not see each other's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FCPLibrary;
using MelleZo;
using ReaderStandIn;
using Xunit;

namespace MelleZo.Tests
{
    /// <summary>
    /// The device jobs, end to end: the program's classes as MainWindow joins them, the stand-in
    /// reader on the other end of a pseudo-terminal.
    /// </summary>
    [Collection("program")]
    public class DeviceTests
    {
        private readonly ProgramFixture program;

        public DeviceTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>A file as the reader holds it, its name and content in Computer Braille.</summary>
        private static HeldFile held(string name, string text)
        {
            // The same TranslatorID picks the translator for the name and content bytes and is
            // stored as TranslateId, so the listing back-translates the name with the matching
            // method.
            ITranslator translator = TranslatorBuilder.getInstance().getTranslator(new TranslatorID(1, 1, 0));
            HeldFile file = new HeldFile();
            file.Guid = Guid.NewGuid().ToString("N");
            // A fixed date in the 19-character form the controller parses, which
            // Connect_DeviceInfoAndListing compares back.
            file.Date = "2025-06-07 08:09:10";
            file.Status = 1;
            file.TranslateId = new TranslatorID(1, 1, 0).toNumber();
            file.Name = translator.translateText(name);
            file.Content = translator.translateText(text);
            return file;
        }

        private static InterialFile onReader(string guid)
        {
            // Gives null when the guid is not in the controller's last successful listing, so a
            // removal is only visible after a fresh listing.
            return FCPControler.getInstance().getFileListResult().Find(f => f.getGuid() == guid);
        }

        [Fact]
        public void Start_PortOpenErrorAndEmptyListing()
        {
            Assert.NotNull(program.ListAtStart);
            Assert.Empty(program.ListAtStart);
            program.ClearEvents();

            // No device exists at this path, so opening fails and the controller passes on
            // et_PortOpenError.
            FCPControler.getInstance().openPort("/dev/no-such-reader");

            program.WaitFor(FCPEvent.EventType.et_PortOpenError);
        }

        [Fact]
        public void Connect_DeviceInfoAndListing()
        {
            using (StandInReader reader = new StandInReader(1, 2, 3, "SN0000000042"))
            {
                HeldFile file = held("held.txt", "abc");
                reader.Add(file);

                program.Connect(reader);

                // Connect recorded exactly one state change, to connected.
                Assert.Equal(new[] { true }, program.ConnectionStates);
                // The reader was built with version bytes 1, 2 and 3 and a 12-character serial,
                // and both come back through the device-info action.
                Assert.Equal("1.2.3", FCPControler.getInstance().getDeviceInfo().getVersion());
                Assert.Equal("SN0000000042", FCPControler.getInstance().getDeviceInfo().getSerial());
                InterialFile listed = onReader(file.Guid);
                Assert.Equal("held.txt", listed.Name);
                // FileSize is the content length from the long listing: 3 bytes for "abc".
                Assert.Equal(3, listed.FileSize);
                Assert.Equal("2025-06-07 08:09:10", listed.ModificationDate);
                program.Disconnect();
            }
        }

        [Fact]
        public void CopyToReader_UploadsBrailleAndName()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                program.Connect(reader);
                // 50000 characters make an upload long enough to produce progress reports.
                InterialFile file = FileManager.getInstance().addNewFile(ProgramFixture.SourceFile("Upload.txt", new string('a', 50000)), TranslationDicManager.DefaultID);
                int progress = 0;
                FCPControler.ProcessDel onProgress = (index, size, count) => Interlocked.Increment(ref progress);
                FCPControler.getInstance().UploadProcessEvent += onProgress;

                FCPControler.getInstance().sendFile(file);
                program.WaitFor(FCPEvent.EventType.et_UploadFileOK);
                FCPControler.getInstance().UploadProcessEvent -= onProgress;

                // The last chunk is reported sent before the reader has taken it.
                ProgramFixture.WaitFor(() => reader.Files.Any(f => f.Guid == file.getGuid()));
                HeldFile stored = reader.Files.Single(f => f.Guid == file.getGuid());
                // The reader holds exactly the bytes the controller read from the translated file,
                // and the Braille name it sent.
                Assert.Equal(File.ReadAllBytes(PathManager.translatedFile(file.getGuid())), stored.Content);
                Assert.Equal(file.getTranslatedNameArray(), stored.Name);
                Assert.True(progress > 0);

                FCPControler.getInstance().getFileList();
                program.WaitFor(FCPEvent.EventType.et_GetFileListOK, 2);
                // The name is read back by back-translating the Braille name in the listing, and
                // it comes out in lower case.
                Assert.Equal("upload.txt", onReader(file.getGuid()).Name);
                program.Disconnect();
            }
        }

        [Fact]
        public void CopyToPc_DownloadedAndAdded()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                HeldFile file = held("fromreader.txt", "hello\nworld");
                reader.Add(file);
                program.Connect(reader);

                program.GetFile(onReader(file.Guid));
                program.WaitFor(FCPEvent.EventType.et_DownloadFileOK);

                // The reader's \n appears as \r\n in the file added to the PC library.
                Assert.Equal("hello\r\nworld", File.ReadAllText(PathManager.interialFile(file.Guid)));
                Assert.Contains(FileManager.getInstance().getLocalList(), f => f.getGuid() == file.Guid && f.Name == "fromreader.txt");
                program.Disconnect();
            }
        }

        [Fact]
        public void RemoveFromReader_DeletedOrRefused()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                HeldFile file = held("remove.txt", "x");
                reader.Add(file);
                program.Connect(reader);

                RemoveFilesOperation.getInstance().RemoveFiles(new List<InterialFile> { onReader(file.Guid) }, 2);
                program.WaitFor(FCPEvent.EventType.et_DeleteFileOK);
                FCPControler.getInstance().getFileList();
                program.WaitFor(FCPEvent.EventType.et_GetFileListOK, 2);
                Assert.Null(onReader(file.Guid));

                // No held file has this guid, so the reader refuses the delete and the controller
                // raises et_DeleteFileError.
                InterialFile unknown = new InterialFile(Encoding.ASCII.GetBytes(new string('0', 32)), "none.txt", new byte[] { 1 }, new TranslatorID(1, 1, 0), DateTime.Now, 0, 1);
                FCPControler.getInstance().deleteFile(unknown);
                program.WaitFor(FCPEvent.EventType.et_DeleteFileError);
                program.Disconnect();
            }
        }

        [Fact]
        public void Abort_StopsTheTransferAndDropsTheQueue()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                program.Connect(reader);
                // Three copies of a 200000-character file, each under its own name, give transfers
                // long enough to abort the first one partway through.
                string source = ProgramFixture.SourceFile("big.txt", new string('b', 200000));
                List<InterialFile> files = new List<InterialFile>();
                for (int i = 0; i < 3; i++)
                    files.Add(FileManager.getInstance().addNewFileWithNewName(source, TranslationDicManager.DefaultID));
                int progress = 0;
                FCPControler.ProcessDel onProgress = (index, size, count) => Interlocked.Increment(ref progress);
                FCPControler.getInstance().UploadProcessEvent += onProgress;

                foreach (InterialFile file in files)
                    FCPControler.getInstance().sendFile(file);
                // Waiting for progress makes sure the first upload is running when abort is
                // called, so the other two are still queued and get dropped.
                ProgramFixture.WaitFor(() => progress > 0);
                FCPControler.getInstance().abort();
                FCPControler.getInstance().UploadProcessEvent -= onProgress;

                program.WaitFor(FCPEvent.EventType.et_Aborted);
                program.WaitFor(FCPEvent.EventType.et_GetFileListOK, 3);
                // Only the running upload reports, and it fails. The reader keeps an upload only
                // after its last chunk, so its store stays empty.
                Assert.Equal(0, program.Count(FCPEvent.EventType.et_UploadFileOK));
                Assert.Equal(1, program.Count(FCPEvent.EventType.et_UploadFileError));
                Assert.Empty(reader.Files);
                program.Disconnect();
            }
        }

        [Fact]
        public void Disconnect_AndTheReaderLeaving()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                program.Connect(reader);
                program.Disconnect();
                Assert.Equal(new[] { true, false }, program.ConnectionStates);
            }

            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                program.Connect(reader);
                // Leave sends the reader's exit frame, and the library reports et_PortDisconnected
                // without Disconnect being called.
                reader.Leave();
                program.WaitFor(FCPEvent.EventType.et_PortDisconnected);
                // The state change can be recorded after the event is seen, so the test waits for
                // it before comparing.
                ProgramFixture.WaitFor(() => program.ConnectionStates.Count == 2);
                Assert.Equal(new[] { true, false }, program.ConnectionStates);
            }
        }

        [Fact]
        public void DeviceInfo_MemoryFromTheListing()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                program.Connect(reader);
                // With no files held, the available memory reads 100.
                Assert.Equal("100", CheckMemorySpaceInDevice.getInstance().Availablememory());

                HeldFile file = held("large.txt", "");
                // The long listing reports this 1048576-byte size, which lowers the figure to 99.9
                // without setting off the warning.
                file.Content = new byte[1024 * 1024];
                reader.Add(file);
                FCPControler.getInstance().getFileList();
                program.WaitFor(FCPEvent.EventType.et_GetFileListOK, 2);

                Assert.Equal("99.9", CheckMemorySpaceInDevice.getInstance().Availablememory());
                Assert.False(CheckMemorySpaceInDevice.getInstance().Warning());
                program.Disconnect();
            }
        }
    }
}
