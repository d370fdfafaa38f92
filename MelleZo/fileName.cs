/*
 * Pairs a display name with its translated bytes; ToString returns the plain name so list controls
 * show it.
 */
namespace MelleZo
{
    class FileName
    {
        private string name;
        private byte[] translatedName;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public byte[] Translated
        {
            get { return translatedName; }
            set { translatedName = value; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
