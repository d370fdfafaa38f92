/*
 * Saves the translation mode choice (method ID, table ID, tag and the always-ask flag) to
 * ConversionMode.binary under PathManager.mainPath(), and reads it back. Serialize writes three
 * Int32 values and then a Boolean with BinaryWriter, and Deserialize must read the same types in
 * the same order. The getSave… getters return zero or false until a Deserialize call succeeds. The
 * shared instance from getInstance keeps the last values read.
 */
using System;
using System.IO;

namespace MelleZo
{
    [Serializable]
    public class TranslateModeSerializer
    {
        /// <summary>
        /// Staging values, used only on a temporary instance while writing or reading; the
        /// r-prefixed fields hold what the getters return.
        /// </summary>
        private int _methodID { get; set; }
        private int _tableID { get; set; }
        private int _tag { get; set; }
        private Boolean _alwask { get; set; }
        private Boolean ralwask;
        private int rMethodID, rTableID, rTag;

        private static TranslateModeSerializer _instance = new TranslateModeSerializer();
        public static TranslateModeSerializer getInstance()
        {
            if (_instance == null)
            {
                _instance = new TranslateModeSerializer();
            }
            return _instance;
        }

        public void Serialize(int methodID, int tableID, int tag, Boolean alwaysask)
        {
            TranslateModeSerializer tr = new TranslateModeSerializer();
            {
                tr._methodID = methodID;
                tr._tableID = tableID;
                tr._tag = tag;
                tr._alwask = alwaysask;
            };

            // The stream is opened before the try, so failing to create the file reaches the
            // caller, while write errors inside the try are discarded.
            FileStream stream = new FileStream(PathManager.mainPath() + @"\ConversionMode.binary", FileMode.Create, FileAccess.Write, FileShare.None);

            try
            {
                using (stream)
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(tr._methodID);
                    writer.Write(tr._tableID);
                    writer.Write(tr._tag);
                    writer.Write(tr._alwask);
                }

            }
            catch
            {

            }
        }

        public void Deserialize()
        {
            TranslateModeSerializer tr = new TranslateModeSerializer();
            // FileMode.Open throws when the file is missing, and it does so outside the try, so
            // the caller gets the exception; TranslateMode depends on that to write defaults.
            FileStream stream = new FileStream(PathManager.mainPath() + @"\ConversionMode.binary", FileMode.Open, FileAccess.Read, FileShare.None);

            try
            {
                using (stream)
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    tr._methodID = reader.ReadInt32();
                    tr._tableID = reader.ReadInt32();
                    tr._tag = reader.ReadInt32();
                    tr._alwask = reader.ReadBoolean();
                    // The readable copies are assigned only after all four reads succeed; a short
                    // file makes a read throw first and leaves the previous values in place.
                    this.rMethodID = tr._methodID;
                    this.rTableID = tr._tableID;
                    this.rTag = tr._tag;
                    this.ralwask = tr._alwask;
                }
            }
            catch
            {

            }
        }

        public int getSaveMethod()
        {
            return this.rMethodID;
        }

        public int getSaveTable()
        {
            return this.rTableID;
        }

        public int getSaveTag()
        {
            return this.rTag;
        }
        public Boolean getAlwaysAsk()
        {
            return this.ralwask;
        }

    }
}
