using FCPLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelleZo {
    /// <summary>
    /// This class provides back translation from block of braille data to text file.
    /// It accepts specific table ID and Options
    /// </summary>
    class DBBackTranslator : IBackTranslator {
        private TranslatorID translatorID;
        private IntPtr handle = IntPtr.Zero;
        private int maxLineSize = 5000;
        int options = 0;
        bool grade1 = false;
        int computerTable = 0;
        bool opened = false;
        string table;
        string scan;
        string chitab;
        string trans = " a1b'k2l@cif/msp\"e3h9o6r^djg>ntq,*5<-u8v.%[$+x!&;:4\\0z7(_?w]#y)=";
        /// <summary>
        /// Bit 0x01 of options selects grade1 mode, which changes the prefix sent to the translator
        /// in backTranslator.
        /// </summary>
        public DBBackTranslator(TranslatorID translatorID, string table, string scan, string chitab, int computerTable, int options) {
            this.translatorID = translatorID;
            this.options = options;
            this.computerTable = computerTable;
            if ( (options & 0x01) > 0) {
                grade1 = true;
            } else
                grade1 = false;

            init(table, scan, chitab);
        }

        public TranslatorID getTranslationID() {
            return translatorID;
        }

        public string translateBraille(byte[] braille) {
            // When computerTable is positive and a matching translator exists, it takes over
            // entirely. Otherwise this falls back to the handle opened in init.
            if ( computerTable > 0 ) {
                IBackTranslator backTranslatorComputer = BackTranslatorBuilder.getInstance().getBackComputerTranslator(computerTable);
                if ( backTranslatorComputer != null ) {
                    return backTranslatorComputer.translateBraille(braille);
                }
            }
            char[] charResult = backTranslator(0, braille.Length - 1, braille);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(charResult);
            return sb.ToString();
        }

        public void init(string table, string scan, string chitab) {
            this.table = table;
            this.scan = scan;
            this.chitab = chitab;
            // A non-zero result leaves opened false. close then skips BRLTRN_Destroy, and no
            // translation uses the unset handle: translateFile fails and text comes out empty.
            if ( DuxburyLib.BRLTRN_CreateW(PathManager.DuxburyTable(table), PathManager.DuxburyTable(scan), ref handle, "", PathManager.DuxburyTable(chitab)) != 0 )
                return;
            opened = true;
        }

        public void close() {
            if ( opened ) {
                DuxburyLib.BRLTRN_Destroy(handle);
            }
        }

        public bool translateFile(InterialFile file) {
            if ( !opened || !file.checkIfTranslatedExist() ) {
                return false;
            }

            // The translated input is read in full before the interial output file is deleted. A
            // failure to delete is ignored, and the StreamWriter later overwrites the file anyway.
            byte[] data = System.IO.File.ReadAllBytes(PathManager.translatedFile(file.getGuid()));
            try {
                System.IO.File.Delete(PathManager.interialFile(file.getGuid()));
            } catch ( Exception ) {

            }
            // Empty input still produces an empty output file and counts as success.
            if ( data.Length == 0 ) {
                System.IO.File.Create(PathManager.interialFile(file.getGuid())).Close();
                return true;
            }
            long beginIndex = 0;
            List<long> lineBreakIndex = new List<long>();
            long lineSize = 0;
            long index = 0;
            bool endFile = false;

            StreamWriter writer = new StreamWriter(PathManager.interialFile(file.getGuid()));
            // Splits the data into chunks for the translator. 0xFF ends a line and is written as
            // CRLF, and 0x00 bytes are remembered as break points. When a chunk reaches
            // maxLineSize, it is cut at the last 0x00 if there is one, and otherwise at the
            // current position.
            do {
                if ( index >= data.Length ) {
                    endFile = true;
                    //write
                    if ( beginIndex < index ) {
                        char[] written = backTranslator(beginIndex, (data.Length - 1), data);
                        writer.Write(written, 0, written.Length);
                    }
                } else {
                    if ( lineSize >= maxLineSize ) {
                        if ( lineBreakIndex.Count > 0 ) {
                            long lastBrk = lineBreakIndex[lineBreakIndex.Count - 1];
                            //write from beginIndex to lastBrk;
                            char[] written = backTranslator(beginIndex, lastBrk, data);
                            writer.Write(written, 0, written.Length);
                            beginIndex = lastBrk + 1;
                            // Rewinds to the break. index++ at the bottom then moves to beginIndex,
                            // so that byte is checked for 0xFF or 0x00 like any other.
                            index = lastBrk;
                            lineSize = 0;
                            lineBreakIndex.Clear();

                        } else {
                            //write from beginIndex to index;
                            char[] written = backTranslator(beginIndex, index - 1, data);
                            writer.Write(written, 0, written.Length);
                            lineBreakIndex.Clear();
                            // The byte at index starts the next chunk; index++ at the bottom
                            // brings it back to be checked.
                            beginIndex = index;
                            index--;
                            lineSize = 0;
                        }
                    } else {
                        if ( data[index] == 0xFF ) {
                            //write from beginIndex to index;
                            char[] written = backTranslator(beginIndex, index - 1, data);
                            writer.Write(written, 0, written.Length);
                            writer.Write('\r');
                            writer.Write('\n');
                            lineBreakIndex.Clear();
                            beginIndex = index + 1;
                            lineSize = 0;
                        } else if ( data[index] == 0x00 ) {
                            lineBreakIndex.Add(index);
                        }
                    }
                }
                index++;
                lineSize++;
            } while ( !endFile );


            writer.Close();
            return true;
        }

        /// <summary>
        /// Maps a cell byte to a character through its position in trans. Bytes at or past
        /// trans.Length become a space (32).
        /// </summary>
        private UInt16 brToUint16(byte br) {
            int index = br;
            if ( index >= trans.Length )
                return 32;

            return trans[index];
        }

        /// <summary>
        /// Counts entries up to and including the first 0. If there is no 0, it counts the whole
        /// array.
        /// </summary>
        private int countU16(UInt16[] array) {
            int count = 0;
            for ( int i = 0; i < array.Length; i++ ) {
                count++;
                if ( array[i] == 0 )
                    break;

            }
            return count;
        }

        private char[] backTranslator(long indexBeg, long indexEnd, byte[] braille) {
            long size = indexEnd - indexBeg + 1;
            if ( opened && size > 0 ) {
                UInt16[] data;
                long startIndex = 0;
                if ( grade1 ) {
                    // In grade1 mode, four fixed code units are prepended. A matching four-unit
                    // prefix is stripped from the output below.
                    data = new UInt16[size + 5];
                    data[0] = 0x1C;
                    data[1] = 0x67;
                    data[2] = 0x31;
                    data[3] = 0x1F;
                    startIndex = 4;
                } else {
                    data = new UInt16[size + 1];
                    startIndex = 0;
                }
                for ( long i = 0; i < size; i++ )
                    data[startIndex + i] = brToUint16(braille[indexBeg + i]);
                data[startIndex + size] = 0x00;
                // The output buffer is 20 times the input length. The size stated to the call is
                // capped at UInt16's largest value, so longer inputs don't wrap it.
                UInt16[] translated = new UInt16[data.Length * 20];
                UInt16 cells = 0;
                int resultRaw = DuxburyLib.BRLTRN_TranslateString(handle, data, translated, (UInt16)Math.Min(translated.Length, UInt16.MaxValue), 0, ref cells);
                if ( resultRaw == 0 ) {
                    long startWr = 0;
                    if ( grade1 ) {
                        if ( (translated[0] == 0x1C) && (translated[1] == 0x67) && (translated[2] == 0x31) && (translated[3] == 0x1F) ) {
                            startWr = 4;
                        }
                    }
                    // Drops the terminating 0 and any stripped prefix; characters are copied from
                    // startWr, just after the prefix.
                    long writeSize = countU16(translated) - 1 - startWr;
                    char[] chars = new char[writeSize];
                    for ( long i = 0; i < writeSize; i++ ) {
                        chars[i] = (char)translated[startWr + i];
                    }
                    return chars;

                }
            }
            // A failed translation, an unopened table or an empty range gives an empty array, not
            // an error.
            return new char[0];
        }
    }
}
