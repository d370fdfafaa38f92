/*
 * Holds the metadata of one stored file: its guid, source path, translator id, status, creation
 * and modification times, size, name, translated name bytes and lower-case extension. The
 * constructors fill these fields from raw values, byte arrays or all-string records, and each one
 * ends by deriving the extension from the name. The string form stores the translated name as hex
 * and times as "yyyy-MM-dd HH:mm:ss"; stringToByte and strToTime parse these back, and
 * getTranslatedName and the date getters write them out again. The existence checks look up the
 * stored and translated copies through PathManager by guid and refresh the size when a copy is
 * found.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;

namespace MelleZo
{
    public class InterialFile
    {
        private FileGuid fileGuid;
        private string originalPath;
        private TranslatorID translatorID;
        private UInt16 status;
        private DateTime creationDate;
        private DateTime modificationDate;
        private long fileSize;
        private FileName fileName;

        private string fileExtension;

        //instance var for testing
        private string orPathTest;
        /// <summary>
        /// Set only by the three-string constructor and read back only by the two *Test getters.
        /// </summary>
        private string trPathText;

        public string selectedtext { get; set; }

        #region class init part

        /// <summary>
        /// Sets shared defaults for the name and path based constructors; the placeholder name
        /// "Abc" is replaced by every caller except the parameterless one.
        /// </summary>
        private void init()
        {
            fileGuid = new FileGuid();
            translatorID = new TranslatorID();

            status = 0;
            creationDate = DateTime.Now;
            modificationDate = DateTime.Now;

            fileName = new FileName();
            fileName.Name = "Abc";
            fileSize = 0;

            fileExtension = "";
        }
        public InterialFile() { init(); }

        public InterialFile(string name) {
            init();
            fileName.Name = name;
            // Must run after the name is assigned, because the extension is taken from
            // fileName.Name.
            getFileExtensionFromName();
       }

        public InterialFile(string name, string orginalPath, string translatedPath)
        {
            init();
            fileName.Name = name;
            getFileExtensionFromName();

            orPathTest = orginalPath;
            trPathText = translatedPath;
        }

        public InterialFile(string name, Int64 size) {
            init();
            fileName.Name = name;
            fileSize = size;
            getFileExtensionFromName();
        }

        public InterialFile(string name, Int64 size, string originalPath) {
            init();
            fileName.Name = name;
            fileSize = size;
            this.originalPath = originalPath;
            getFileExtensionFromName();
        }

        /// <summary>
        /// Does not call init, so every field is set here; status is cast to UInt16, so the default
        /// of 1 is stored as 1.
        /// </summary>
        public InterialFile(string originalPath, TranslatorID translatorID, DateTime creationDate, DateTime modificationDate, Int64 fileSize, int status = 1, string newName = "")
        {
            fileGuid = new FileGuid();
            this.translatorID = translatorID;
            this.creationDate = creationDate;
            this.modificationDate = modificationDate;
            this.fileSize = fileSize;

            fileName = new FileName();
            if (newName.Length > 0)
                fileName.Name = newName;
            else
                fileName.Name = Path.GetFileName(originalPath);
            this.originalPath = originalPath;

            getFileExtensionFromName();
            this.status = (UInt16)status;
        }

        public InterialFile(byte[] guid, string name, byte[] translatedName, TranslatorID translatorID, DateTime modificationDate, Int64 fileSize, int status= 1)
        {
            fileGuid = new FileGuid(guid);
            this.translatorID = translatorID;

            this.modificationDate = modificationDate;
            // No creation time is passed, so it is set equal to the modification time.
            this.creationDate = modificationDate;

            this.fileSize = fileSize;

            fileName = new FileName();
            fileName.Name = name;
            fileName.Translated = translatedName;

            // An empty string here means this record has no source path.
            originalPath = "";
            getFileExtensionFromName();
            this.status = (UInt16)status;
        }
        #endregion

        #region string to array functiones

        /// <summary>
        /// Reads each pair of hex digits as one byte, so "0AFF" gives {0x0A, 0xFF}; an odd final
        /// character is ignored and an empty string gives an empty array, while a non-hex pair
        /// makes int.Parse throw.
        /// </summary>
        private byte[] stringToByte(string str)
        {
            byte[] byteStr = new byte[str.Length / 2];
            int j = 0;
            for (int i = 0; i < byteStr.Length; i++)
            {
                byteStr[i] = (byte)int.Parse(str.Substring(j, 2), System.Globalization.NumberStyles.HexNumber);
                j = j + 2;
            }

            return byteStr;
        }

        /// <summary>
        /// Reverses the "yyyy-MM-dd HH:mm:ss" format: splitting on space, dash and colon yields six
        /// numbers in year, month, day, hour, minute, second order. A segment that fails to parse
        /// stays 0, which makes the DateTime constructor throw for month or day; fewer than six
        /// segments throws on indexing, and segments after the sixth are ignored.
        /// </summary>
        private DateTime strToTime(string str)
        {
            char[] delimiterChars = { ' ', '-', ':' };
            string[] seg = str.Split(delimiterChars);

            int[] digit = new int[seg.Length];

            for (int i = 0; i < digit.Length; i++)
            {
                int d = 0;
                if (Int32.TryParse(seg[i], out d))
                {
                    digit[i] = d;
                }
            }

            return new DateTime(digit[0], digit[1], digit[2], digit[3], digit[4], digit[5]);
        }

        #endregion

        /// <summary>
        /// Builds a file from a record made entirely of strings; fileSize keeps its default of 0
        /// because no size is given.
        /// </summary>
        public InterialFile(string guid, string originalPath, string status, string translatorID, string orginalName, string translationName, string creationDate, string modificationDate)
        {
            fileGuid = new FileGuid(guid);
            this.originalPath = originalPath;

            try
            {
                this.status = UInt16.Parse(status);
            }
            catch (Exception)
            {
                // Text that does not parse, or a number above 65535, falls back to status 1.
                this.status = 1;
            }

            uint num = 0;
            try
            {
                num = UInt32.Parse(translatorID);
            }
            catch (Exception)
            {
                // A translator id that does not parse as an unsigned integer becomes 0.
                num = 0;
            }
            
            this.translatorID = new TranslatorID(num);

            fileName = new FileName();
            fileName.Name = orginalName;

            // translationName must be the hex form produced by getTranslatedName.
            fileName.Translated = stringToByte(translationName);

            this.creationDate = strToTime(creationDate);
            this.modificationDate = strToTime(modificationDate);

            getFileExtensionFromName(); 
        }

        public string GetCreatedDate()
        {
            return creationDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string GetModificationDate()
        {
            return modificationDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public UInt16 getStatus()
        {
            return status;
        }

        public TranslatorID getTranslatorID()
        {
            return translatorID;
        }

        private void getFileExtensionFromName()
        {
            // Lower-cases the name before taking the extension, so "A.TXT" gives ".txt"; a name
            // without a dot gives "".
            fileExtension = Path.GetExtension(fileName.Name.ToLower());
        }


        public string getOriginalPath()
        {
            return originalPath;
        }

        public string getGuid()
        {
            return fileGuid.ToString();
        }

        public byte[] getGuidArray()
        {
            return fileGuid.getArray();
        }

        TranslatorID TransID
        {
            get { return translatorID; }
            set { translatorID = value; }
        }
        public string Name {
            get { return fileName.Name; }
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits, so {0x0A, 0xFF} gives "0AFF", the form
        /// stringToByte reads; an unset translated name gives "".
        /// </summary>
        public string getTranslatedName()
        {
            if (fileName.Translated == null) return "";
            StringBuilder str = new StringBuilder();

            for (int i =0; i < fileName.Translated.Length; i++)
            {
                str.Append(fileName.Translated[i].ToString("X2"));
            }

            return str.ToString();
        }

        public byte[] getTranslatedNameArray()
        {
            // Returns a copy, so callers changing the array do not alter the stored name.
            return (byte[])fileName.Translated.Clone();
        }

        public void setTranslatedName(byte[] translatedName)
        {
            fileName.Translated = translatedName;
        }

        /// <summary>
        /// Casts each character of the formatted modification time to one byte; with this format
        /// the result is 19 bytes of digits and separators.
        /// </summary>
        public byte[] getChangeDateArray()
        {
            string str = modificationDate.ToString("yyyy-MM-dd HH:mm:ss");
            byte[] date = new byte[str.Length];
            for (int i = 0; i < date.Length; i++)
            {
                date[i] = (byte)str[i];
            }

            return date;
        }

        public Int64 FileSize {
            get { return fileSize; }
        }

        public string ModificationDate {
            get { return modificationDate.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public string Extension
        {
            get {
                return fileExtension;
            }
        }

        public string getTranslatedPath() { return "";
        }
        public string getNoTranslatedPath() { return ""; }

        public string getTranslatedPathTest() { return trPathText; }
        public string getNoTranslatedPathTest() { return orPathTest; }


        /// <summary>
        /// whether isfileexist
        /// </summary>
        /// <returns></returns>
        public bool checkIfExist() {
            // Looks the stored copy up by guid rather than by name or original path.
            string aPath = PathManager.interialFile(fileGuid.ToString());
            if ( File.Exists(aPath ) ) 
                {
                    var fi = new FileInfo(aPath);

                    // Overwrites the size field with the size on disk, so calling this has a side
                    // effect.
                    fileSize = fi.Length;

                    return true;
                }
            else
                    return false;
            }

        public bool checkIfTranslatedExist()
        {
            string aPath = PathManager.translatedFile(fileGuid.ToString());
            if (File.Exists(aPath))
            {
                var fi = new FileInfo(aPath);

                // Writes the translated copy's length into the same fileSize field that
                // checkIfExist uses, so the last check called decides the reported size.
                fileSize = fi.Length;

                return true;
            }
            else
                return false;
        }


        public static void test()
        {
            // The extension read back here is ".txt".
            InterialFile f = new InterialFile("a.txt", 1);
            string s = f.Extension;

            InterialFile f2 = new InterialFile("Name", "C:\\tmpFIles\\a1.txt", "C:\\tmpFIles\\b1.txt");
            string s4 = f2.getNoTranslatedPathTest();

            String s3 = f2.getTranslatedPathTest();
        }
    }
}
