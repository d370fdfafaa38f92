/*
 * Translates a text file into braille bytes one character at a time. translateFile reads the
 * interial file of an InterialFile, lowercases A–Z, looks each byte up in trans and writes the
 * translated file. translateText delegates to the translator that TranslatorBuilder returns for
 * the same ID. Carriage returns are dropped, line feeds become 255, and form feeds become 255,
 * 246, 255, which SimpleBrfBackTranslator turns back into text.
 */
using System;

namespace MelleZo
{
    class SimpleBrfTranslator : ITranslator
    {
        private TranslatorID translatorID;
        private string trans = " a1b'k2l@cif/msp\"e3h9o6r^djg>ntq,*5<-u8v.%[$+x!&;:4\\0z7(_?w]#y)=";

        private const int bufferSize = 200;
        public SimpleBrfTranslator(TranslatorID translatorID)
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

        /// <summary>
        /// Adds 32 to A–Z only, so 'A' (65) becomes 'a' (97); all other bytes pass through
        /// unchanged.
        /// </summary>
        private byte toLowel(byte b)
        {
            if (b >= 'A' && b <= 'Z')
            {
                return (byte)(b + 32);
            }
            return b;
        }

        private byte translateByte(byte c)
        {
            if (c == 10)
            {
                return 255;
            }
            // Linear search returning the index of the first matching character; a byte that is
            // not found maps to 0, the same value a space gets at index 0.
            for (int i = 0; i < trans.Length; i++)
            {
                if (trans[i] == c)
                {
                    return (byte)i;
                }
            }
            return 0;
        }

        private long countPageChars(byte[] content)
        {
            long pageCount = 0;
            for (long i = 0; i < content.Length; i++)
            {
                if (content[i] == 12)
                {
                    pageCount++;
                }
            }
            return pageCount;
        }

        /// <summary>
        /// Just translate a text file in a *.brf file in computer-braille.
        /// <br></br>
        /// The file is actualy just translate char by char, but with some expections:
        /// <br></br>
        /// For example just [] isnt translated to [-;], (for this is need backtranslation in text and the back translation of [;])
        /// <br></br>
        /// The same case is with wordsigns, just words, separeted with spaces translated in braille.
        /// </summary>
        /// <param name="file"></param>
        public bool translateFile(InterialFile file)
        {
            if (!file.checkIfExist()) return false;


            long realLen = 0;
            try
            {
                // The existing translated file is deleted before reading and again just before
                // writing; delete failures are ignored.
                System.IO.File.Delete(PathManager.translatedFile(file.getGuid()));
            }
            catch (System.Exception e) { }

            byte[] content = System.IO.File.ReadAllBytes(PathManager.interialFile(file.getGuid()));
            long countPabgeChar = countPageChars(content);

            // Each form feed grows from one byte to three, so two extra bytes are reserved per
            // form feed, and dropped carriage returns only shrink the output. Example: "A\r\n\f"
            // (4 bytes, one form feed) reserves 6 and yields translateByte('a'), 255, 255, 246,
            // 255, which is 5 bytes.
            byte[] transres = new byte[content.Length + countPabgeChar * 2];

            for (long i = 0; i < content.Length; i++)
            {

                if (content[i] == 13)
                {
                    continue;
                }
                else if (content[i] == 12)
                {
                    if (realLen < transres.Length)
                    {
                        transres[realLen] = 255;
                        realLen++;
                    }
                    if (realLen < transres.Length)
                    {
                        transres[realLen] = 246;
                        realLen++;
                    }
                    if (realLen < transres.Length)
                    {
                        transres[realLen] = 255;
                        realLen++;
                    }

                }
                else
                {
                    if (realLen < transres.Length)
                    {
                        transres[realLen] = translateByte(toLowel(content[i]));
                        realLen++;
                    }
                }
            }

            // Trims to the bytes actually written, since skipped carriage returns leave unused
            // space at the end of transres.
            byte[] res = new byte[realLen];
            for (long i = 0; i < realLen; i++)
            {
                res[i] = transres[i];
            }

            try
            {
                System.IO.File.Delete(PathManager.translatedFile(file.getGuid()));
            }
            catch (System.Exception e) { }

            // Both branches write the file, so an empty source still leaves an empty translated
            // file.
            if (res.Length != 0)
            {
                System.IO.File.WriteAllBytes(PathManager.translatedFile(file.getGuid()), res);
            }
            else
            {
                System.IO.File.WriteAllBytes(PathManager.translatedFile(file.getGuid()), new byte[0]);
            }

            return true;
        }

        public byte[] translateText(string text)
        {
            // trans is not used here; the builder's translator for the same ID translates the text
            // and is closed afterwards.
            ITranslator tr = TranslatorBuilder.getInstance().getTranslator(this.translatorID);
            byte[] ret = tr.translateText(text);
            tr.close();
            return ret;
        }
    }
}
