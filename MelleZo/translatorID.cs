namespace MelleZo
{
    public class TranslatorID
    {

        public TranslatorID()
        {
            this.Method = 0;
            this.Table = 0;
            this.Tag = 0;

        }
        public TranslatorID(byte[] ar)
        {
            this.fromArrary(ar);
        }

        public TranslatorID(uint number)
        {
            this.fromNumber(number);
        }

        public TranslatorID(byte method, ushort table, byte tag)
        {
            this.Method = method;
            this.Table = table;
            this.Tag = tag;
        }

        public byte Method { get; set; }

        public ushort Table { get; set; }

        public byte Tag { get; set; }

        /// <summary>
        /// create a number form the translator id
        /// </summary>
        /// <returns></returns>
        public uint toNumber()
        {
            byte m = this.Method;
            uint t = this.Table;
            uint tg = this.Tag;

            int mi = m;
            // A method of 128 or more makes mi negative, but the uint cast below keeps the same
            // bits.
            mi = mi << 24;

            tg = tg << 16;

            return ((uint)mi | t | tg);
        }

        /// <summary>
        /// create a array from the DictionaryID object
        /// </summary>
        /// <returns>the Array</returns>
        public byte[] toArrary()
        {
            byte[] ar = new byte[] { Method, Tag, 0, 0 };
            int low = Table;
            low = low & 0xff;
            int high = Table;
            high = high >> 8;
            high = high & 0xff;
            ar[2] = (byte)high;
            ar[3] = (byte)low;
            return ar;
        }

        /// <summary>
        /// create the dictionaryid object from an number
        /// </summary>
        /// <param name="number">the number to read the data from</param>
        public void fromNumber(uint number)
        {
            this.Method = (byte)((number >> 24) & 0xFF);
            this.Tag = (byte)((number >> 16) & 0xFF);
            this.Table = (ushort)(number & 0xFFFF);
        }

        /// <summary>
        /// create the dictionaryID object fromt he given array
        /// </summary>
        /// <param name="ar">the array to read the data from</param>
        public void fromArrary(byte[] ar)
        {
            this.Method = ar[0];
            this.Tag = ar[1];
            int high = ar[2];
            high = high << 8;
            this.Table = (ushort)(high | ar[3]);
        }
    }
}
