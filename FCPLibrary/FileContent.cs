/*
 * Wraps an upload byte array by reference, together with a settable Index that the class itself
 * never moves; getSize throws if no content was ever set.
 */
using System;

namespace FCPLibrary
{
    class FileContent
    {
        private byte[] content;
        private int index;

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public FileContent()
        {

        }

        public FileContent(byte[] content)
        {
            setContent(content);
        }

        public int getSize()
        {
            return content.Length;
        }

        public byte[] getContent()
        {
            return content;
        }

        public void setContent(byte[] content)
        {
            this.content = content;
        }

    }
}
