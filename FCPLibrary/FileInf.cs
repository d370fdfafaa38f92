/*
 * Describes one file on the device and parses it from fixed-width records. There are two layouts:
 * the short record (DH_, 70 bytes) and the long record (DL_, 79 bytes), which adds an eight-digit
 * file length. Each field is followed by one separator byte that the parsers skip. GUID and date
 * are kept as raw bytes, while status, translation id, length and name length are ASCII hex text
 * parsed into numbers. The parsers read only the name length; Name is assigned separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FCPLibrary
{
    public class FileInf
    {
        public const int DH_GuidSize = 32;
        public const int DH_DateSize = 19;
        public const int DH_StatusSize = 4;
        public const int DH_TranlationSize = 8;
        public const int DH_NameLenSize = 2;

        /// <summary>
        /// Each position is the previous field's end plus one separator byte, e.g. date at 33 after
        /// the GUID's 0-31. The last field ends at 68, and DH_Size 70 includes its trailing
        /// separator.
        /// </summary>
        public const int DH_GuidPos = 0;
        public const int DH_DatePos = 33;
        public const int DH_StatusPos = 53;
        public const int DH_TranlationPos = 58;
        public const int DH_NameLenPos = 67;
        public const int DH_Size = 70;

        public const int DL_GuidSize = 32;
        public const int DL_DateSize = 19;
        public const int DL_StatusSize = 4;
        public const int DL_TranlationSize = 8;
        public const int DL_FileLenSize = 8;
        public const int DL_NameLenSize = 2;

        public const int DL_GuidPos = 0;
        public const int DL_DatePos = 33;
        public const int DL_StatusPos = 53;
        public const int DL_TranlationPos = 58;
        /// <summary>
        /// The long layout inserts the file length at 67-74 and moves the name length to 76-77;
        /// DL_Size 79 again counts one trailing byte.
        /// </summary>
        public const int DL_FileLenPos = 67;
        public const int DL_NameLenPos = 76;
        public const int DL_Size = 79;

        private byte[] guid;
        private byte[] date;
        private UInt16 status;
        private UInt32 translateId;


        private byte nameSize;
        private byte[] name;

        /// <summary>
        /// Filled only by setFromByteLong; the short parser leaves it unchanged.
        /// </summary>
        private UInt32 size;


        /// <summary>
        /// Set by setTranslate and never cleared.
        /// </summary>
        private bool translated;
        private string translation="";


        public FileInf()
        {

        }

        /// <summary>
        /// GUID and Date keep the caller's array itself, whereas Name stores a clone.
        /// </summary>
        public byte[] GUID
        {
            get {return guid; }
            set { guid = value; }
        }

        public byte[] Date
        {
            get { return date; }
            set { date = value; }
        }

        public UInt16 Status
        {
            get { return status; }
            set { status = value; }
        }

        public UInt32 TranslateId
        {
            get { return translateId; }
            set { translateId = value; }
        }

        public UInt32 Size {
            get { return size; }
            set { size = value; }
        }

        public byte NameSize {
            get { return nameSize; }
            set { nameSize = value; }
        }
        public byte[] Name {
            get { return name; }
            // Because of the clone, later edits to the caller's array do not reach this object; a
            // null value throws.
            set { name = (byte[])value.Clone(); }
        }

        /// <summary>
        /// Reads a short record that starts at list[0], so the caller must pass a list beginning at
        /// the record; it returns 70 so the caller can step to the next one. Example: status text
        /// 00A1 parses to 161, and name length text 1F gives nameSize 31. Non-hex text throws
        /// FormatException, and a list with fewer than 69 entries throws.
        /// </summary>
        public int setFromByte(List<byte> list)
        {
            guid = new byte[DH_GuidSize];
            for (int i = 0; i < DH_GuidSize; i++)
            {
                guid[i] = list[i];
            }

            date = new byte[DH_DateSize];
            for (int i = DH_DatePos; i < (DH_DatePos + DH_DateSize); i++)
            {
                date[i - DH_DatePos] = list[i];
            }

            StringBuilder sb = new StringBuilder();
            for (int i = DH_StatusPos; i < (DH_StatusPos + DH_StatusSize); i++)
            {
                sb.Append((char)list[i]);
            }
            status = UInt16.Parse(sb.ToString(), System.Globalization.NumberStyles.HexNumber);

            sb = new StringBuilder();
            for (int i = DH_TranlationPos; i < (DH_TranlationPos + DH_TranlationSize); i++)
            {
                sb.Append((char)list[i]);
            }
            translateId = UInt32.Parse(sb.ToString(), System.Globalization.NumberStyles.HexNumber);

            sb = new StringBuilder();
            for (int i = DH_NameLenPos; i < (DH_NameLenPos + DH_NameLenSize); i++)
            {
                sb.Append((char)list[i]);
            }
            // Two hex digits give at most 255, so the cast to byte keeps the value intact.
            nameSize = (byte)Int32.Parse(sb.ToString(), System.Globalization.NumberStyles.HexNumber);
            return FileInf.DH_Size;
        }

        /// <summary>
        /// Same as setFromByte but for the long layout, and it also fills size; it needs at least
        /// 78 entries and returns 79.
        /// </summary>
        public int setFromByteLong(List<byte> list)
        {
            guid = new byte[DL_GuidSize];
            for (int i = 0; i < DL_GuidSize; i++)
            {
                guid[i] = list[i];
            }

            date = new byte[DL_DateSize];
            for (int i = DL_DatePos; i < (DL_DatePos + DL_DateSize); i++)
            {
                date[i - DL_DatePos] = list[i];
            }

            StringBuilder sb = new StringBuilder();
            for (int i = DL_StatusPos; i < (DL_StatusPos + DL_StatusSize); i++)
            {
                sb.Append((char)list[i]);
            }
            status = UInt16.Parse(sb.ToString(), System.Globalization.NumberStyles.HexNumber);

            sb = new StringBuilder();
            for (int i = DL_TranlationPos; i < (DL_TranlationPos + DL_TranlationSize); i++)
            {
                sb.Append((char)list[i]);
            }
            translateId = UInt32.Parse(sb.ToString(), System.Globalization.NumberStyles.HexNumber);

            sb = new StringBuilder();
            for (int i = DL_FileLenPos; i < (DL_FileLenPos + DL_FileLenSize); i++)
            {
                sb.Append((char)list[i]);
            }
            size = UInt32.Parse(sb.ToString(), System.Globalization.NumberStyles.HexNumber);

            sb = new StringBuilder();
            for (int i = DL_NameLenPos; i < (DL_NameLenPos + DL_NameLenSize); i++)
            {
                sb.Append((char)list[i]);
            }
            nameSize = (byte)Int32.Parse(sb.ToString(), System.Globalization.NumberStyles.HexNumber);
            return FileInf.DL_Size;
        }

        /// <summary>
        /// Any string, even an empty one, marks the file as translated.
        /// </summary>
        public void setTranslate(string translation)
        {
            translated = true;
            this.translation = translation;
        }

        public string getTranslate()
        {
            
            if(translated)
            {
                return translation;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// With translation "Doc" and name bytes 41 42 (nameSize 2), the text starts "Doc[4142] [
        /// ns:02 st: "; without a translation the hex name appears bare. It reads nameSize entries
        /// of name and every guid byte, so both arrays must be set and name must hold at least
        /// nameSize bytes.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (translated)
            {
                sb.Append(translation);
                sb.Append("[");
            }
            for (int i = 0; i < nameSize ; i++)
            {
                sb.Append(name[i].ToString("X2"));
            }
            if (translated)
            {
                sb.Append("]");
            }

            sb.Append(" [ ns:");
            sb.Append(nameSize.ToString("X2"));
            sb.Append(" st: ");
            sb.Append(status.ToString("X4"));
            sb.Append(" ti: ");
            sb.Append(translateId.ToString("X8"));
            sb.Append(" s: ");
            sb.Append(size.ToString("X8"));
            sb.Append(" ");
            for (int i = 0; i < guid.Length ; i++)
            {
                sb.Append((char)guid[i]);
            }            
            sb.Append(" ]");

            return sb.ToString();
        }


    }
}
