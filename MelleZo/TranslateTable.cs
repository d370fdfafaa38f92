/*
 * Holds one translation table's name, IDs, the File1T–File3T and File1B–File3B names and two
 * option values; ToString returns Name so a list bound to tables shows the name.
 */
namespace MelleZo
{
    class TranslateTable
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public int ComputerID { get; set; }

        public string File1T { get; set; }
        public string File2T { get; set; }
        public string File3T { get; set; }

        public string File1B { get; set; }
        public string File2B { get; set; }
        public string File3B { get; set; }

        public int IDT { get; set; }
        public int IDB { get; set; }

        public int Option { get; set; }
        public int Settings { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
