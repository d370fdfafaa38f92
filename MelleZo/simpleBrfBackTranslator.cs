/*
 * Back-translates a stored braille file into text. translateFile reads the translated file of an
 * InterialFile, maps each byte through trans, and rewrites the interial file from the result.
 * translateBraille hands byte arrays to a translator from BackTranslatorBuilder. Byte 255 marks a
 * line end, and 255, 246, 255 marks a page break, matching what SimpleBrfTranslator writes.
 */
namespace MelleZo
{
    /// <summary>
    /// A simple Back Translator for *.brf files in computer braille
    /// </summary>
    class SimpleBrfBackTranslator : IBackTranslator
    {
        private TranslatorID translatorID;
        /// <summary>
        /// The index is the braille byte value and the character at that index is its text form;
        /// SimpleBrfTranslator searches the same string in reverse.
        /// </summary>
        private string trans = " a1b'k2l@cif/msp\"e3h9o6r^djg>ntq,*5<-u8v.%[$+x!&;:4\\0z7(_?w]#y)=";

        private const int bufferSize = 200;

        public SimpleBrfBackTranslator(TranslatorID translatorID)
        {
            this.translatorID = translatorID;
        }
        public void close()
        {
            return;
        }

        public TranslatorID getTranslationID()
        {
            return this.translatorID;
        }

        public string translateBraille(byte[] braille)
        {
            // Does not use trans; the builder's translator for the same ID does the work and is
            // closed afterwards.
            IBackTranslator tr = BackTranslatorBuilder.getInstance().GetBackTranslator(this.translatorID);
            string res = tr.translateBraille(braille);
            tr.close();
            return res;
        }
        private byte translateByte(byte b)
        {
            // A lone 246 outside a 255, 246, 255 sequence still becomes form feed (12); values at
            // or past trans.Length become a space (32).
            if (b == 246)
            {
                return 12;
            }
            if (b < trans.Length)
            {
                return (byte)trans[b];
            }
            return 32;
        }

        public bool translateFile(InterialFile file)
        {
            if (!file.checkIfTranslatedExist()) return false;
            byte[] allContent = System.IO.File.ReadAllBytes(PathManager.translatedFile(file.getGuid()));
            try
            {
                // The old interial file is deleted first and any failure is ignored;
                // FileMode.Create below replaces it in either case.
                System.IO.File.Delete(PathManager.interialFile(file.getGuid()));
            }
            catch (System.Exception e) { }

            //empty file
            if (allContent.Length == 0)
            {
                System.IO.File.Create(PathManager.interialFile(file.getGuid())).Dispose();
                return true;
            }

            System.IO.FileStream fs = new System.IO.FileStream(PathManager.interialFile(file.getGuid()), System.IO.FileMode.Create);
            System.IO.BinaryWriter sw = new System.IO.BinaryWriter(fs);

            bool stop = false;

            long length = allContent.Length;
            long pos = 0;

            int bufpos = 0;

            // Five spare bytes let a CR LF pair be appended when bufpos is bufferSize - 1 without
            // overrunning before the flush check.
            byte[] buffer = new byte[bufferSize + 5];
            do
            {
                // Example: input 1, 255, 246, 255, 255 gives trans[1], 12, then CR LF, because the
                // last 255 has fewer than two bytes after it.
                if (allContent[pos] == 255)
                {
                    bool noPageTag = false;
                    if (pos + 2 < allContent.Length)
                    {
                        if (allContent[pos + 1] == 246 && allContent[pos + 2] == 255)
                        {
                            buffer[bufpos] = 12;
                            bufpos++;
                            pos += 3;
                            noPageTag = true;
                        }
                    }

                    if (!noPageTag)
                    {
                        buffer[bufpos] = 13;
                        bufpos++;
                        buffer[bufpos] = 10;
                        bufpos++;
                        pos++;
                    }

                }
                else
                {
                    buffer[bufpos] = translateByte(allContent[pos]);
                    bufpos++;
                    pos++;
                }



                // Flushes when the buffer reaches bufferSize or the input is used up, so the last
                // partial buffer is written before the loop stops.
                if (pos >= length || bufpos >= bufferSize)
                {
                    sw.Write(buffer, 0, bufpos);
                    bufpos = 0;
                }
                if (pos >= length)
                {
                    stop = true;
                }
            }
            while (!stop);
            sw.Close();
            fs.Close();
            return true;
        }
    }

}
