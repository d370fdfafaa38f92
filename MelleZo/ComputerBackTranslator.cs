/*
 * Turns Computer-braille byte files back into text using a hex table that the constructor loads
 * once. Each byte is looked up on its own: 255 is a line break, 0 is a space, and any byte missing
 * from the table also becomes a space. translateFile reads a file's translated bytes and rewrites
 * that file's text copy, finding both through PathManager by the file's GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelleZo
{
    class ComputerBackTranslator : IBackTranslator
    {
        TranslatorID translatorID;
  
        const int bufferSize = 200;

        // bytes to char
        Dictionary<int, int> brToChar = new Dictionary<int, int>();

        /// <summary>
        /// Each line holds two hex numbers separated by one space: the first is the byte looked up
        /// and the second is the character code. Lines with fewer than two parts are skipped. A bad
        /// hex value, a duplicate key (Dictionary.Add throws) or a missing file stops the load and
        /// is only logged, and the entries read before it are kept. With an empty table, every byte
        /// other than 255 becomes a space.
        /// </summary>
        void readTable(string path)
        {
            try
            {
                brToChar.Clear();
                string readstr;

                // The reader is disposed on leaving the try, even when parsing throws.
                using StreamReader reader = new StreamReader(path);

                while ((readstr = reader.ReadLine()) != null)
                {
                    string[] values = readstr.Split(' ');

                    if (values.Length >= 2)
                    {
                        int brValue = int.Parse(values[0], System.Globalization.NumberStyles.HexNumber);
                        int charValue = int.Parse(values[1], System.Globalization.NumberStyles.HexNumber);
                        brToChar.Add(brValue, charValue);
                    }
                }

                reader.Close();
            }
            catch (Exception e)
            {
                FCPControler cont = FCPControler.getInstance();
                if (cont != null)
                    cont.log("CbT", 1, e);
            }
        }

        public ComputerBackTranslator(TranslatorID translatorID, string table)
        {
            this.translatorID = translatorID;
            readTable(PathManager.computerTable(table));
        }

        public TranslatorID getTranslationID()
        {
            return translatorID;
        }

        private char translateBraille(byte b)
        {
            char c = ' ';

            if (b == 255)
            {
                c = '\n';
            }
            else if (b == 0)
            {
                c = ' ';
            }
            else
            {
                if (brToChar.TryGetValue(b, out int r))
                {
                    c = (char)r;
                }
                else
                {
                    c = ' ';
                }
            }

            return c;
        }

        public string translateBraille(byte[] braille)
        {
            StringBuilder text = new StringBuilder(braille.Length);

            for (int i = 0; i < braille.Length; i++)
            {
                text.Append(translateBraille(braille[i]));
            }

            return text.ToString();
        }

        public bool translateFile(InterialFile file)
        {
            // Returns false and changes nothing when the file has no translated bytes.
            if (!file.checkIfTranslatedExist())
            {
                return false;
            }

            byte[] inBuffer = File.ReadAllBytes(PathManager.translatedFile(file.getGuid()));
            try
            {
                // The old text file is removed first. A failed delete is ignored, because the
                // writer below overwrites the file anyway.
                File.Delete(PathManager.interialFile(file.getGuid()));
            }
            catch (Exception)
            { }

            if (inBuffer.Length == 0)
            {
                // An empty byte file produces an empty text file and still counts as success.
                File.Create(PathManager.interialFile(file.getGuid())).Close();
                return true;
            }

            StreamWriter oWriter = new StreamWriter(PathManager.interialFile(file.getGuid()));

            bool endPosReached = false;
            long readChar = inBuffer.Length;
            long currPos = 0;
            int outBufferPos = 0;

            // There are five spare slots because one step adds at most two characters and the
            // buffer is flushed once it reaches 200. The fullest it can get is therefore 199 + 2 =
            // 201.
            char[] outBuffer = new char[bufferSize + 5];

            do
            {
                // Here byte 255 is written as "\r\n", whereas the single-byte translateBraille
                // maps it to "\n" alone.
                if (inBuffer[currPos] == 255)
                {
                    outBuffer[outBufferPos] = '\r';
                    outBufferPos++;
                    outBuffer[outBufferPos] = '\n';
                    outBufferPos++;
                    currPos++;
                }
                else
                {
                    outBuffer[outBufferPos] = translateBraille(inBuffer[currPos]);
                    outBufferPos++;
                    currPos++;
                }

                // The buffer is flushed when it is full or when the input runs out, so the last
                // partial chunk is written before the loop ends.
                if (currPos >= readChar || outBufferPos >= bufferSize)
                {
                    oWriter.Write(outBuffer, 0, outBufferPos);
                    outBufferPos = 0;
                }

                if (currPos >= readChar)
                {
                    endPosReached = true;
                }
            }
            while (!endPosReached);

            oWriter.Close();
            return true;
        }
        
        public void close()
        {
            // nop
        }
    }
}
