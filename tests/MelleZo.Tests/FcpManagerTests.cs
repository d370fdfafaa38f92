using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FCPLibrary;
using ReaderStandIn;
using Xunit;

namespace MelleZo.Tests
{
    /// <summary>
    /// FCPLibrary's own calls, through FCPManager and the stand-in reader.
    /// </summary>
    public class FcpManagerTests
    {
        /// <summary>
        /// Builds one stored record whose GUID repeats the first character of guidDigit 32 times,
        /// so "a" gives a GUID of 32 'a' characters, the same value the tests later send back as
        /// bytes.
        /// </summary>
        private static HeldFile held(string guidDigit, string name)
        {
            HeldFile file = new HeldFile();
            // Only the first character is read, and an empty guidDigit would throw
            // IndexOutOfRangeException here.
            file.Guid = new string(guidDigit[0], 32);
            file.Date = "2024-02-03 04:05:06";
            file.Status = 2;
            file.TranslateId = 0x01000001;
            file.Name = Encoding.ASCII.GetBytes(name);
            // Three content bytes, which the long listing reports as Size 3.
            file.Content = new byte[] { 1, 2, 3 };
            return file;
        }

        /// <summary>A call that must end well before its own wait would.</summary>
        private static int within(Func<int> call)
        {
            // Task.Run keeps a hanging call off the test thread. Wait returns false after 10000 ms
            // and the assertion fails, though the task itself keeps running.
            Task<int> task = Task.Run(call);
            Assert.True(task.Wait(10000), "no answer");
            // Result is read only after Wait has returned true, so it does not block.
            return task.Result;
        }

        private static FCPManager open(StandInReader reader)
        {
            FCPManager manager = new FCPManager(1);
            // OpenConnection must return 0 here, or every test fails before reaching its own
            // calls.
            Assert.Equal(0, manager.OpenConnection(reader.PortName));
            return manager;
        }

        /// <summary>
        /// Changes the date, status, translate ID and name of a held record and checks that the
        /// reader stored all four. The same FileInf, now carrying a GUID the reader does not hold,
        /// must then make ChangeFileInfo return 1.
        /// </summary>
        [Fact]
        public void ChangeFileInfoAndCheckState_AnErReplyReturnsOne()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                reader.Add(held("a", "old"));
                FCPManager manager = open(reader);

                FileInf changed = new FileInf();
                changed.GUID = Encoding.ASCII.GetBytes(new string('a', 32));
                changed.Date = Encoding.ASCII.GetBytes("2030-12-31 23:59:58");
                changed.Status = 7;
                changed.TranslateId = 0x02000001;
                changed.Name = Encoding.ASCII.GetBytes("renamed");
                // NameSize matches the seven ASCII bytes of "renamed".
                changed.NameSize = 7;
                Assert.Equal(0, manager.ChangeFileInfo(changed));
                Assert.Equal(0, manager.CheckState());

                HeldFile stored = reader.Files.Single();
                Assert.Equal("2030-12-31 23:59:58", stored.Date);
                Assert.Equal(7, stored.Status);
                Assert.Equal(0x02000001u, stored.TranslateId);
                Assert.Equal("renamed", Encoding.ASCII.GetString(stored.Name));

                // Only the GUID changes, so the failure comes from the unknown file and not from
                // any other field.
                changed.GUID = Encoding.ASCII.GetBytes(new string('b', 32));
                Assert.Equal(1, manager.ChangeFileInfo(changed));
                manager.CloseConnection();
            }
        }

        /// <summary>
        /// With the reader silent, CheckState(200) must return 1. The lower bound of 250 ms is
        /// above the 200 passed in, so the call has to wait past that argument before giving up,
        /// and 5000 ms caps how long it may take.
        /// </summary>
        [Fact]
        public void NoReply_ReturnsOneAfterTheWait()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                reader.Silent = true;
                FCPManager manager = open(reader);
                // Started after open, so the connection time is not counted in the measured wait.
                Stopwatch watch = Stopwatch.StartNew();

                Assert.Equal(1, manager.CheckState(200));

                Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);
                manager.CloseConnection();
            }
        }

        /// <summary>
        /// A 50-byte packet size forces the listing records to be split across packets. The short
        /// list and the long list must both rebuild every field of the two records, and only the
        /// long list carries the content size.
        /// </summary>
        [Fact]
        public void ListRecordSplitAcrossPackets_ReadWhole()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                reader.PacketSize = 50;
                reader.Add(held("c", "first"));
                reader.Add(held("d", "second name"));
                FCPManager manager = open(reader);

                List<FileInf> shortList;
                List<FileInf> longList;
                Assert.Equal(0, manager.GetFileList(out shortList));
                Assert.Equal(0, manager.GetFileLongList(out longList));

                // The same field checks run against both lists, because each listing call parses
                // its own split reply.
                foreach (List<FileInf> list in new[] { shortList, longList })
                {
                    Assert.Equal(new[] { "first", "second name" }, list.Select(f => Encoding.ASCII.GetString(f.Name)));
                    Assert.Equal(new string('d', 32), Encoding.ASCII.GetString(list[1].GUID));
                    Assert.Equal("2024-02-03 04:05:06", Encoding.ASCII.GetString(list[1].Date));
                    Assert.Equal(2, list[1].Status);
                    Assert.Equal(0x01000001u, list[1].TranslateId);
                }
                // Size comes from the three content bytes set by held.
                Assert.Equal(3u, longList[1].Size);
                manager.CloseConnection();
            }
        }

        /// <summary>
        /// Inserts two spaces ahead of each packet's opening brace. Listing and download must still
        /// read whole records, and within makes a call that stalls fail after ten seconds.
        /// </summary>
        [Fact]
        public void PacketsPaddedBeforeTheBrace_ReadWhole()
        {
            using (StandInReader reader = new StandInReader(1, 0, 0, "SN1"))
            {
                reader.PacketSize = 50;
                reader.PaddingBeforeBrace = "  ";
                HeldFile file = held("e", "padded");
                // 120 bytes numbered 0 to 119, more than two 50-byte packets of content, so the
                // download has to be put back together from several packets in order.
                file.Content = Enumerable.Range(0, 120).Select(i => (byte)i).ToArray();
                reader.Add(file);
                FCPManager manager = open(reader);

                // Initialised to null because they are assigned inside lambdas, and the compiler
                // cannot prove definite assignment through a lambda before they are read later.
                List<FileInf> shortList = null;
                List<FileInf> longList = null;
                byte[] content = null;
                Assert.Equal(0, within(() => manager.GetFileList(out shortList)));
                Assert.Equal(0, within(() => manager.GetFileLongList(out longList)));
                // GetFile takes the GUID as ASCII bytes, here 32 'e' characters.
                Assert.Equal(0, within(() => manager.GetFile(Encoding.ASCII.GetBytes(file.Guid), out content)));

                Assert.Equal("padded", Encoding.ASCII.GetString(shortList.Single().Name));
                Assert.Equal("padded", Encoding.ASCII.GetString(longList.Single().Name));
                Assert.Equal(file.Content, content);
                manager.CloseConnection();
            }
        }
    }
}
