/*
 * Turns a text file into Computer-braille bytes, one byte per character, using a hex table that
 * the constructor reads once. translateFile reads a file's text copy and writes its translated
 * byte file, finding both through PathManager by the file's GUID. translateText does the same for
 * a single string in memory. Line feeds become 255, and spaces and unknown characters become 0,
 * which is how ComputerBackTranslator reads them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace MelleZo
{
    class ComputerTranslator : ITranslator
    {
        // char to bytes
        Dictionary<int, int> charToBr = new Dictionary<int, int>();
        
        TranslatorID translatorID;

        const int bufferSize = 200;

        /// <summary>
        /// The table has the same format as the back table: two space-separated hex numbers per
        /// line, first the character code looked up and then its byte. Any error stops the load and
        /// is only logged, and the entries read so far are kept.
        /// </summary>
        void readTable(string path)
        {
            try
            {
                charToBr.Clear();
                string readstr;

                using StreamReader reader = new StreamReader(path);

                while ((readstr = reader.ReadLine()) != null)
                {
                    string[] values = readstr.Split(' ');

                    if (values.Length >= 2)
                    {
                        int brValue = int.Parse(values[0], System.Globalization.NumberStyles.HexNumber);
                        int charValue = int.Parse(values[1], System.Globalization.NumberStyles.HexNumber);
                        charToBr.Add(brValue, charValue);
                    }
                }

                reader.Close();
            }
            catch(Exception e)
            {
                FCPControler cont = FCPControler.getInstance();
                if (cont != null)
                    cont.log("CoT", 0, e);
            }
        }

        public ComputerTranslator(TranslatorID translatorID, string table)
        {
            this.translatorID = translatorID;
            readTable(PathManager.computerTable(table));

        }

        public TranslatorID getTranslationID()
        {
            return translatorID;
        }

        public bool translateFile(InterialFile file)
        {
            if (!file.checkIfExist())
            {
                return false;
            }

            // Output is capped at FileSize bytes, so characters beyond that many are read but
            // dropped.
            byte[] buffer = new byte[file.FileSize];
            long pos = 0;


            try
            {
                File.Delete(PathManager.translatedFile(file.getGuid()));
            }
            catch (Exception)
            { }
      

            // StreamReader decodes the text as UTF-8 unless a byte-order mark indicates another
            // encoding, so one character can come from several bytes.
            StreamReader sReader = new StreamReader(PathManager.interialFile(file.getGuid()));

            char[] temp = new char[bufferSize];
            bool finish = false;
            do
            {
                int len = sReader.Read(temp, 0, temp.Length);

                for (int i = 0; i < len; i++)
                {
                    // Skipping carriage returns makes a "\r\n" pair produce a single 255.
                    if (temp[i] != '\r' && pos < buffer.Length) //removing end line
                    {
                        buffer[pos] = translateChar(temp[i]);

                        pos++;
                    }
                }

                // A read that returns fewer characters than the 200-character buffer holds is
                // taken as the end of the file.
                if (len < temp.Length)
                    finish = true;
            } while (!finish);

            sReader.Close();

            // Only the pos bytes actually produced are kept, so ten CRLF line endings make the
            // output ten bytes shorter.
            byte[] outBuffer = new byte[pos];

            for (int i = 0; i < pos; i++)
            {
                outBuffer[i] = buffer[i];
            }

            try
            {
                File.Delete(PathManager.translatedFile(file.getGuid()));
            }
            catch (Exception)
            { }

            if (outBuffer.Length > 0)
            {
                File.WriteAllBytes(PathManager.translatedFile(file.getGuid()), outBuffer);
            }
            else
            {
                File.WriteAllBytes(PathManager.translatedFile(file.getGuid()), new byte[0]);
            }

            return true;
        }

        private byte translateChar(char c)
        {
            byte result;

            if (c == '\n')
            {
                result = 255;
            }
            else if (c == ' ')
            {
                result = 0;
            }
            else
            {
                if (charToBr.TryGetValue(c, out int r))
                {
                    // The cast keeps only the low 8 bits of the table value.
                    result = (byte)r;
                }
                else
                {
                    result = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike translateFile, this method does not skip carriage returns, so a "\r" goes through
        /// the table and becomes 0 if the table does not list it.
        /// </summary>
        public byte[] translateText(string text)
        {
            byte[] inBuffer = new byte[text.Length];
            
            for (int i = 0; i < text.Length; i++)
            {
                inBuffer[i] = translateChar(text[i]);
            }

            return inBuffer;
        }

        public void close()
        {
            // nop
        }
    }
}
