// STAND-IN for the braille reader, a device these machines lack. It is not the device: it opens a
// pseudo-terminal pair, gives the terminal side's path to open as the serial port, and answers
// FCPLibrary's protocol (shared/reader-protocol.md) from the files it holds in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ReaderStandIn
{
    /// <summary>
    /// One file on the stand-in reader: its record and its content, exactly as the PC sent them.
    /// </summary>
    public class HeldFile
    {
        public string Guid;
        public string Date;
        public ushort Status;
        public uint TranslateId;
        public byte[] Name;
        public byte[] Content;
    }

    public class StandInReader : IDisposable
    {
        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        private readonly int master;
        private readonly int slave;
        private readonly Thread thread;
        private volatile bool disposed;

        private readonly object sync = new object();
        private readonly List<HeldFile> files = new List<HeldFile>();
        private readonly List<byte> input = new List<byte>();
        private readonly Queue<byte[]> packets = new Queue<byte[]>();
        private HeldFile upload;

        private readonly byte[] version;
        private readonly byte[] serial;

        /// <summary>Path of the terminal side, to open as the serial port.</summary>
        public string PortName { get; }

        /// <summary>Largest payload of one NXTPKA packet.</summary>
        public int PacketSize { get; set; } = 256;

        /// <summary>Bytes sent between an NXTPKA packet's payload and its closing '}'.</summary>
        public string PaddingBeforeBrace { get; set; } = "";

        /// <summary>While set, what the PC sends is read and never answered.</summary>
        public bool Silent { get; set; }

        public StandInReader(byte major, byte minor, byte rev, string serialNumber)
        {
            version = new byte[] { major, minor, rev };
            serial = Encoding.Latin1.GetBytes(serialNumber.PadRight(12).Substring(0, 12));

            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new InvalidOperationException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            PortName = Marshal.PtrToStringAnsi(ptsname(master));

            // The terminal side stays open here too, raw and without echo, so reads on the master
            // side keep working while the PC has the port closed.
            slave = open(PortName, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);

            thread = new Thread(readLoop) { IsBackground = true };
            thread.Start();
        }

        /// <summary>The files held now, in the order they were added.</summary>
        public List<HeldFile> Files
        {
            get { lock (sync) { return new List<HeldFile>(files); } }
        }

        public void Add(HeldFile file)
        {
            lock (sync) { files.Add(file); }
        }

        /// <summary>The reader leaves: sends {fDEVEXT}.</summary>
        public void Leave()
        {
            send("{fDEVEXT}");
        }

        public void Dispose()
        {
            disposed = true;
            close(slave);
            close(master);
        }

        private void readLoop()
        {
            byte[] buffer = new byte[4096];
            while (!disposed)
            {
                long n = (long)read(master, buffer, (IntPtr)buffer.Length);
                if (n <= 0)
                {
                    Thread.Sleep(5);
                    continue;
                }
                if (Silent)
                    continue;
                lock (sync)
                {
                    for (int i = 0; i < n; i++)
                        input.Add(buffer[i]);
                    process();
                }
            }
        }

        private void send(string text)
        {
            send(Encoding.Latin1.GetBytes(text));
        }

        private void send(byte[] data)
        {
            int done = 0;
            while (done < data.Length && !disposed)
            {
                byte[] rest = new byte[data.Length - done];
                Array.Copy(data, done, rest, 0, rest.Length);
                long n = (long)write(master, rest, (IntPtr)rest.Length);
                if (n > 0)
                    done += (int)n;
                else
                    Thread.Sleep(1);
            }
        }

        private static int hex(string text)
        {
            return int.Parse(text, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Takes whole frames off the input. Bytes before a '{' (the start bytes) are skipped; an
        /// upload chunk is read by its length, every other frame up to its '}'.
        /// </summary>
        private void process()
        {
            while (true)
            {
                int start = input.IndexOf((byte)'{');
                if (start < 0)
                {
                    input.Clear();
                    return;
                }
                input.RemoveRange(0, start);
                if (input.Count < 9)
                    return;

                string command = Encoding.Latin1.GetString(input.GetRange(2, 6).ToArray());
                if (command == "NXTPKD")
                {
                    if (input.Count < 17)
                        return;
                    string head = Encoding.Latin1.GetString(input.GetRange(0, 17).ToArray());
                    int length = hex(head.Substring(12, 4));
                    if (input.Count < 18 + length)
                        return;
                    byte[] chunk = input.GetRange(17, length).ToArray();
                    input.RemoveRange(0, 18 + length);
                    receiveChunk(hex(head.Substring(9, 2)) == 1, chunk);
                    continue;
                }

                int end = input.IndexOf((byte)'}');
                if (end < 0)
                    return;
                string frame = Encoding.Latin1.GetString(input.GetRange(0, end + 1).ToArray());
                input.RemoveRange(0, end + 1);
                answer(command, frame.Length > 10 ? frame.Substring(9, frame.Length - 10) : "");
            }
        }

        private HeldFile find(string guid)
        {
            return files.Find(f => f.Guid == guid);
        }

        /// <summary>
        /// Reads "guid32 date19 h4(status) h8(translate id) h2(name length) namehex", the record of
        /// SETFIL (after its size) and CHNFIL.
        /// </summary>
        private static HeldFile parseRecord(string record)
        {
            HeldFile file = new HeldFile();
            file.Guid = record.Substring(0, 32);
            file.Date = record.Substring(33, 19);
            file.Status = (ushort)hex(record.Substring(53, 4));
            file.TranslateId = (uint)hex(record.Substring(58, 8));
            file.Name = new byte[hex(record.Substring(67, 2))];
            for (int i = 0; i < file.Name.Length; i++)
                file.Name[i] = (byte)hex(record.Substring(70 + 2 * i, 2));
            return file;
        }

        private static string nameHex(byte[] name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in name)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        private void answer(string command, string args)
        {
            switch (command)
            {
                case "GETLST":
                case "GETLLT":
                    {
                        bool longList = command == "GETLLT";
                        List<byte> listing = new List<byte>();
                        foreach (HeldFile f in files)
                        {
                            string record = f.Guid + " " + f.Date + " " + f.Status.ToString("X4") + " " + f.TranslateId.ToString("X8") + " "
                                + (longList ? f.Content.Length.ToString("X8") + " " : "")
                                + f.Name.Length.ToString("X2") + " " + nameHex(f.Name) + "\n";
                            listing.AddRange(Encoding.Latin1.GetBytes(record));
                        }
                        queuePackets(listing.ToArray());
                        send("{f" + (longList ? "FILLLT" : "FILLST") + " OK " + files.Count.ToString("X4") + "}");
                    }
                    break;

                case "SNDPKA":
                    if (packets.Count > 0)
                        send(packets.Dequeue());
                    break;

                case "GETFIL":
                    {
                        HeldFile f = find(args);
                        if (f == null)
                        {
                            send("{fFILSND ER}");
                            break;
                        }
                        queuePackets(f.Content);
                        send("{fFILSND OK " + f.Content.Length.ToString("X8") + "}");
                    }
                    break;

                case "SETFIL":
                    upload = parseRecord(args.Substring(9));
                    upload.Content = new byte[0];
                    send("{fFILREC OK}{fSNDPKD}");
                    break;

                case "CHNFIL":
                    {
                        HeldFile changed = parseRecord(args);
                        HeldFile f = find(changed.Guid);
                        if (f == null)
                        {
                            send("{fFILCHN ER}");
                            break;
                        }
                        f.Date = changed.Date;
                        f.Status = changed.Status;
                        f.TranslateId = changed.TranslateId;
                        f.Name = changed.Name;
                        send("{fFILCHN OK}");
                    }
                    break;

                case "DELFIL":
                    send(files.RemoveAll(f => f.Guid == args) > 0 ? "{fFILDEL OK}" : "{fFILDEL ER}");
                    break;

                case "CHKSTT":
                    send("{fSTTRES OK}");
                    break;

                case "CHKSER":
                    {
                        List<byte> reply = new List<byte>(Encoding.Latin1.GetBytes("{fSERRES OK " + version[0].ToString("X2") + version[1].ToString("X2") + version[2].ToString("X2") + " "));
                        reply.AddRange(serial);
                        reply.Add((byte)'}');
                        send(reply.ToArray());
                    }
                    break;

                case "CLSSTT":
                    send("{fCLSSTT OK}");
                    break;
            }
        }

        /// <summary>
        /// Cuts data into NXTPKA packets of at most PacketSize bytes, the last one with id 01; each
        /// SNDPKA takes the next.
        /// </summary>
        private void queuePackets(byte[] data)
        {
            packets.Clear();
            int pos = 0;
            do
            {
                int length = Math.Min(PacketSize, data.Length - pos);
                bool last = pos + length >= data.Length;
                List<byte> packet = new List<byte>(Encoding.Latin1.GetBytes("{fNXTPKA " + (last ? "01" : "00") + " " + length.ToString("X4") + " "));
                packet.AddRange(new ArraySegment<byte>(data, pos, length));
                packet.AddRange(Encoding.Latin1.GetBytes(PaddingBeforeBrace + "}"));
                packets.Enqueue(packet.ToArray());
                pos += length;
            } while (pos < data.Length);
        }

        /// <summary>
        /// One upload chunk: kept, then the next is asked for; after the last, the file is held,
        /// in place of one with the same id.
        /// </summary>
        private void receiveChunk(bool last, byte[] chunk)
        {
            if (upload == null)
                return;
            byte[] content = new byte[upload.Content.Length + chunk.Length];
            upload.Content.CopyTo(content, 0);
            chunk.CopyTo(content, upload.Content.Length);
            upload.Content = content;

            if (!last)
            {
                send("{fSNDPKD}");
                return;
            }
            files.RemoveAll(f => f.Guid == upload.Guid);
            files.Add(upload);
            upload = null;
        }
    }
}
