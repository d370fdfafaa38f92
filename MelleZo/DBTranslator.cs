/*
 * Translates text into braille bytes through the native brltrn library. The constructor opens a
 * translation handle from three table files. Each line becomes a zero-terminated ushort array,
 * goes through BRLTRN_TranslateString, and each resulting code is mapped to its index in trans.
 * translateFile reads a stored text file line by line, splits overlong lines through procesLong
 * and splitLine, and writes the bytes to the translated file with 0xFF between lines.
 * translateText handles a single string and may pass it to a computer-table translator instead.
 * The handle is valid while opened is true and is released by close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FCPLibrary;
using System.IO;
using System.Resources;

namespace MelleZo
{
    class DBTranslator : ITranslator
    {
        private TranslatorID translatorID;

        private int options;
        /// <summary>
        /// Set from bit 0 of options; in this mode four fixed codes are prepended to the input, and
        /// stripped from the output when they come back.
        /// </summary>
        private bool grade1 = false;

        /// <summary>
        /// Native translation handle filled by BRLTRN_CreateW; it is used only while opened is
        /// true.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;
        private String table;
        private String scan;
        private String chitab;

        /// <summary>
        /// When above zero, translateText hands text to the computer translator with this number
        /// instead of the native handle.
        /// </summary>
        private int computerTable;

        private bool opened = false;

        /// <summary>
        /// Lines of this many characters or more are split into chunks of at most this length
        /// before translation.
        /// </summary>
        private int maxLineSize = 5000;

        /// <summary>
        /// Lookup table for U16ToBr: a character's position in this string is the byte written for
        /// it, so the character at index 3 becomes byte 3.
        /// </summary>
        private String trans = " a1b'k2l@cif/msp\"e3h9o6r^djg>ntq,*5<-u8v.%[$+x!&;:4\\0z7(_?w]#y)=";

        public DBTranslator(TranslatorID translatorID, string table, string scan, string chitab, int computerTable, int options)
        {            
            this.translatorID = translatorID;
            this.computerTable = computerTable;
            this.init(table, scan, chitab);

            this.options = options;
            this.grade1 = false;

            // Only bit 0 is tested; e.g. options 5 sets grade1, while options 4 leaves it false.
            if ((options & 1) > 0)
            {
                grade1 = true;
            }

        }

        /// <summary>
        /// Maps the first len codes of a to bytes by searching trans; codes that are not found
        /// become 0. When len exceeds the array, the length falls back to the number of codes
        /// before the first zero.
        /// </summary>
        private byte[] U16ToBr(ushort[] a, int len)
        {
            int destLen = len;

            if (destLen > a.Length)
            {
                destLen = countU16(a)-1;
            }

            byte[] ret = new byte[destLen];

            for (int i = 0; i < destLen; i++)
            {
                bool found = false;

                for (int j = 0; j < trans.Length; j++)
                {
                    if (a[i] == trans[j])
                    {
                        ret[i] = ((byte)j);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    ret[i] = 0;
                }
            }

            return ret;
        }

        /// <summary>
        /// Opens the native handle with the three tables resolved through PathManager.DuxburyTable
        /// and an empty license-file argument; the library reports success with 0.
        /// </summary>
        public void init(string table, string scan, string chitab)
        {
            this.table = table;
            this.scan = scan;
            this.chitab = chitab;

            // A nonzero return means the library did not open the tables; opened stays false, the
            // handle is never used or destroyed, and translateFile fails.
            if (DuxburyLib.BRLTRN_CreateW(PathManager.DuxburyTable(table), PathManager.DuxburyTable(scan), ref handle, "", PathManager.DuxburyTable(chitab)) != 0)
            {
                return;
            }

            opened = true;
        }

        /// <summary>
        /// Releases the native handle only when init succeeded.
        /// </summary>
        public void close()
        {
            if (opened)
            {
                DuxburyLib.BRLTRN_Destroy(this.handle);
            }            
        }
        public TranslatorID getTranslationID()
        {
            return translatorID;
        }

        /// <summary>
        /// Builds the zero-terminated input for the library. For "ab" the result is {a, b, 0}
        /// without grade1, and 7 codes with it: the 4 prefix codes, a, b, 0.
        /// </summary>
        private ushort[] strToU16(String s)
        {
            int offset;
            ushort[] a;

            if (grade1)
            {
                a = new ushort[s.Length + 5];
                a[0] = 28; a[1] = 103; a[2] = 49; a[3] = 31;
                offset = 4;
            }
            else
            {                
                a = new ushort[s.Length + 1];
                offset = 0;
            }            

            for (int i = 0; i < s.Length; i++)
            {                
                a[i + offset] = s[i];
            }

            a[s.Length + offset] = 0;

            return a;
        }


        /// <summary>
        /// Counts codes up to and including the first 0, or the whole array when there is none;
        /// e.g. {5, 7, 0, 9} gives 3, so callers subtract 1 to get the text length.
        /// </summary>
        private int countU16(ushort[] a)
        {
            int ret = 0;

            for (int i = 0; i < a.Length; i++)
            {
                ret++;

                if (a[i] == 0)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Translates one line into an output buffer three times the input size, strips the grade1
        /// prefix if the library returns it unchanged, and converts the codes before the terminator
        /// with U16ToBr.
        /// </summary>
        private byte[] translateLine(String line)
        {
            ushort[] data = strToU16(line);

            if (opened && data.Length > 0)
            {
                ushort[] arr = new ushort[data.Length * 3];
                ushort n = 0;


                if (DuxburyLib.BRLTRN_TranslateString(this.handle, data, arr, (ushort)arr.Length, 0, ref n) == 0)
                {
                    int offset = 0;

                    if (grade1)
                    {
                        if (arr[0] == 28 && arr[1] == 103 && arr[2] == 49 && arr[3] == 31)
                        {
                            offset = 4;
                        }
                    }

                    // E.g. grade1 output of 4 prefix codes, 10 braille codes and a 0 gives
                    // countU16 15 and destLen 15-1-4 = 10, which matches the 10 codes left after
                    // Skip(4).
                    int destLen = countU16(arr) - 1 - offset;

                    return U16ToBr(arr.Skip(offset).ToArray(), destLen);
                }
            }

            // A failed translation or an unopened table yields no bytes, so that line is left out
            // of the output.
            return new byte[0];
        }

        /// <summary>
        /// Breaks just after the last space found at or before index maxLineSize-1, so the space
        /// stays with the earlier chunk; if there is no such space past index 0, it cuts exactly
        /// maxLineSize characters. E.g. 12000 characters with that space at 4800 give a first chunk
        /// of 4801 characters; the loop ends once the rest is shorter than maxLineSize.
        /// </summary>
        private string[] splitLine(String line)
        {
            List<string> ret = new List<string>();
            string rem = line;
            bool ok = false;

            while (ok == false)
            {
                if (rem.Length < maxLineSize)
                {
                    ret.Add(rem);
                    ok = true;
                }
                else
                {
                    int pos = rem.LastIndexOf(' ', maxLineSize - 1);

                    if (pos > 0)
                    {
                        ret.Add(rem.Substring(0, pos+1));
                        rem = rem.Substring(pos + 1);
                    }
                    else
                    {
                        ret.Add(rem.Substring(0, maxLineSize));
                        rem = rem.Substring(maxLineSize);
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Chunks of a long line are written back to back with no separator between them, and empty
        /// translations are skipped.
        /// </summary>
        public void procesLong(String line, BinaryWriter bw)
        {
            if (line.Length < maxLineSize)
            {
                byte[] dataB = translateLine(line);

                if (dataB.Length != 0)
                {
                    bw.Write(dataB);
                }
            }
            else
            {
                string[] lines = splitLine(line);

                for (int i = 0; i < lines.Length; i++)
                {
                    byte[] dataB = translateLine(lines[i]);

                    if (dataB.Length != 0)
                    {
                        bw.Write(dataB);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without writing anything when the handle is not open or the stored file is
        /// missing; otherwise it returns true.
        /// </summary>
        public bool translateFile(InterialFile file)
        {
            if (!opened || file.checkIfExist() == false)
            {
                return false;
            }

            // Any existing translated file is removed first; a failed delete is ignored, and
            // FileMode.Create below truncates the file anyway.
            try
            {
                File.Delete(PathManager.translatedFile(file.getGuid()));
            }
            catch (Exception)
            {

            }

            StreamReader reader = new StreamReader(PathManager.interialFile(file.getGuid()));
            FileStream stream = new FileStream(PathManager.translatedFile(file.getGuid()), FileMode.Create);
            BinaryWriter bw = new BinaryWriter(stream);

            String data;
            // first suppresses the separator before the first line, so 0xFF goes between lines,
            // never after them; e.g. lines "a", "", "b" give bytes(a) FF FF bytes(b).
            bool first = true;

            while ((data = reader.ReadLine()) != null)
            {
                if (data.Length > 0)
                {
                    if (first == false)
                    {
                        bw.Write((byte)0xFF);
                    }
                    else
                    {
                        first = false;
                    }

                    procesLong(data, bw);
                }
                else
                {
                    // Empty lines still count as lines, so they add only a separator.
                    if (first == false)
                    {
                        bw.Write((byte)0xFF);
                    }
                    else
                    {
                        first = false;
                    }
                }
            }


            reader.Close();
            // Closing bw flushes its buffered bytes into stream before the stream itself is
            // closed.
            bw.Close();
            stream.Close();


            return true;
        }

        /// <summary>
        /// Uses the computer translator registered for computerTable when one exists; otherwise, or
        /// when computerTable is 0 or below, the text is translated as one line by the native
        /// handle, without splitting.
        /// </summary>
        public byte[] translateText(String text)
        {
            if (computerTable > 0)
            {
                ITranslator t = TranslatorBuilder.getInstance().getComputerTranslator(computerTable);

                if (t != null)
                {
                    return t.translateText(text);
                }
            }

            return translateLine(text);
        }
    }
}
