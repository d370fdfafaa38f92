/*
 * Holds a three-part version number and a fixed 12-byte serial; FCPManager gives callers a copy
 * made with the copy constructor, so their object is separate from the one it was copied from.
 */
using System;
using System.Linq;
using System.Text;

namespace FCPLibrary
{
    public class DeviceInfo
    {
        private byte major;
        private byte minor;
        private byte rev;
        private byte[] serial = new byte[12];

        public DeviceInfo() { }

        public DeviceInfo(byte major, byte minor, byte rev)
        {
            this.major = major;
            this.minor = minor;
            this.rev = rev;
        }

        /// <summary>
        /// Copies at most 12 serial bytes; a shorter source leaves the remaining bytes zero.
        /// </summary>
        public DeviceInfo(DeviceInfo deviceInfo)
        {
            major = deviceInfo.major;
            minor = deviceInfo.minor;
            rev = deviceInfo.rev;

            int len = serial.Length;
            if (deviceInfo.serial.Length < len)
            {
                len = deviceInfo.serial.Length;
            }

            for (int i = 0; i < len; i++)
            {
                serial[i] = deviceInfo.serial[i];
            }
        }
        public byte Major {
            get { return major; }
            set { major = value; }
        }
        public byte Minor
        {
            get { return minor; }
            set { minor = value; }
        }

        public byte Rev
        {
            get { return rev; }
            set { rev = value; }
        }
        /// <summary>
        /// Overwrites only the first min(12, newSerial.Length) bytes, so a shorter serial keeps
        /// whatever trailing bytes were there before.
        /// </summary>
        public void setSerial(byte[] newSerial)
        {
            int len = serial.Length;

            if (newSerial.Length < len)
            {
                len = newSerial.Length;
            }

            for (int i = 0; i < len; i++)
            {
                serial[i] = newSerial[i];
            }
        }

        /// <summary>
        /// E.g. major 1, minor 4 and rev 12 give "1.4.12".
        /// </summary>
        public String getVersion()
        {
            return major.ToString() + "." + minor.ToString() + "." + rev.ToString();
        }

        /// <summary>
        /// Always returns 12 characters, one per byte, including any zero bytes left in unset
        /// positions.
        /// </summary>
        public String getSerial()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < serial.Length; i++)
            {
                sb.Append((char)serial[i]);
            }
            return sb.ToString();
        }
    }
}
