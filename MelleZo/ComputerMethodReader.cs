/*
 * Loads the list of Computer-braille tables from List.xml and wraps it in a TranslateMethod named
 * "Computer Braille". read() streams the XML: each Lang element opens a new table, and the name
 * and id elements after it fill that table in. addFiles then derives each table's two file names
 * from its ID. check() only tests that the list file exists, and getMethdod returns whatever the
 * last successful read built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MelleZo
{
    class ComputerMethodReader : ITranslatorMethodReader
    {
        TranslateMethod method;

        const string NameTag = "name";
        const string IdTag = "id";
        const string LangTag = "Lang";

        const string Name = "Computer Braille";

        public bool check()
        {
            return File.Exists(PathManager.computerTable("List.xml"));
        }

        public TranslateMethod getMethdod()
        {
            return method;
        }

        public void addFiles(List<TranslateTable> tables)
        {
            foreach (TranslateTable table in tables)
            {
                int id = table.ID;
                // The ID is written as at least two uppercase hex digits. ID 10 gives "t0At.txt"
                // and "t0Ab.txt", and ID 300 gives "t12Ct.txt".
                table.File1T = "t" + id.ToString("X2") + "t.txt";
                table.File1B = "t" + id.ToString("X2") + "b.txt";
            }
        }

        public bool read() 
        {
            TranslateTable table = null;
            List<TranslateTable> tables = new List<TranslateTable>();

            using (XmlReader reader = XmlReader.Create(PathManager.computerTable("List.xml")))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    { 
                        string name = reader.Name;

                        // Element names are compared without regard to case. A table joins the
                        // list only when the next Lang starts or when the document ends, which is
                        // why the last table is added after the loop.
                        if (String.Compare(name, LangTag, true) == 0)
                        {
                            if (table != null)
                            {
                                tables.Add(table);
                            }

                           table= new TranslateTable();
                        }
                        else if (String.Compare(name, NameTag, true) == 0)
                        {
                            // name and id must follow a Lang element, because table is still null
                            // before the first one.
                            table.Name = reader.ReadString();
                        }
                        else if (String.Compare(name, IdTag, true) == 0)
                        {
                            string tStr = reader.ReadString();

                            if (int.TryParse(tStr, out int id))
                            {
                                table.ID = id;
                            }
                            else
                            {
                                // An id that is not a whole number becomes 0 instead of causing a
                                // failure.
                                table.ID= 0;
                            }
                        }
                    }
                }

                if (table != null)
                {
                    tables.Add(table);
                }

                // If there are no Lang elements the result is false, and any method built by an
                // earlier read stays in place.
                if (tables.Count > 0)
                {
                    addFiles(tables);
                    method = new TranslateMethod(tables);
                    method.Name = Name;
                    method.ID = (int)TranslationDicManager.TranslateMethods.tm_Computer;
                    return true;
                }
            }

            return false;
        }
    }
}
