/*
 * Holds an identifier as an array of byte-sized character codes, built from a new random Guid, a
 * byte array or a string. Arrays are cloned on the way in and out, so callers never share the
 * internal array.
 */
using System;
using System.Linq;
using System.Text;

namespace MelleZo
{
    /// <summary>
    /// The Guid alike Standard Guid,  used by MelleZo
    /// </summary>
    class FileGuid
    {
        byte[] fileGuid;
        /// <summary>
        /// generate new Guid
        /// </summary>
        public FileGuid()
        {
            generate();
        }

        public FileGuid(byte[] guid)
        {
            this.fileGuid = (byte[])guid.Clone();
        }

        public FileGuid(string guid)
        {
            this.fileGuid = new byte[guid.Length];
            for(int i = 0; i < guid.Length; i++)
            {
                // Each char is cut to its low byte, so characters above code 255 come back changed
                // from ToString.
                this.fileGuid[i] = (byte) guid[i];
            }
        }

        private void generate()
        {
            Guid guid = Guid.NewGuid();
            // Guid.ToString() gives the 36-character hyphenated form; removing the four hyphens
            // leaves 32 lowercase hex characters, each stored as one byte.
            string g = guid.ToString().Replace("-", "");
            this.fileGuid = new byte[g.Length];
            for(int i = 0; i < g.Length; i++)
            {
                this.fileGuid[i] = (byte)g[i];
            }

        }



        public byte[] getArray()
        {
            return (byte[])this.fileGuid.Clone();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.fileGuid.Length; i++)
            {
                sb.Append((char)this.fileGuid[i]);
            }

            return sb.ToString();
        }

    }
}
