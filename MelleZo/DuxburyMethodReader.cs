/*
 * Loads the list of braille translation tables from List.xml in the Duxbury table folder and packs
 * them into one TranslateMethod named Literary Braille, with the tm_Duxbury ID. check tells
 * whether the list file exists, read parses it in a single forward pass, and getMethdod returns
 * the result, which stays null until read has succeeded. Each Lang element opens a new
 * TranslateTable, and the elements after it fill that table until the next Lang, so nesting is
 * ignored. Tr tags fill the forward-translation T file fields and Bt tags fill the
 * back-translation B fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MelleZo
{
    class DuxburyMethodReader : ITranslatorMethodReader
    {        
        const string NameTag = "name";
        const string IdTag = "id";
        const string ComputerIdTag = "Computerid";
        /// <summary>
        /// Compared case-insensitively in read; in each pair, the Tr tag names the
        /// forward-translation file and the Bt tag the back-translation file.
        /// </summary>
        const string TrBtbTag = "TrBtbFile";
        const string BtBtbTag = "BtBtbFile";
        const string TrSctbTag = "TrStbFile";
        const string BtSctTag = "BtStbFile";
        const string TrChbTag = "TrChbFile";
        const string BtChTag = "BtChbFile";
        const string OptionTag = "Option";
        const string SettingsTag = "Settings";
        const string LangTag = "Lang";
        const string Name = "Literary Braille";

        /// <summary>
        /// Set only when read finds at least one table.
        /// </summary>
        TranslateMethod method;

        public bool check()
        {
            return(File.Exists(PathManager.DuxburyTable("List.xml")));
        }

        public TranslateMethod getMethdod()
        {
            return method;
        }

        /// <summary>
        /// Probes the forward and back file of each of the three table pairs for every table in the
        /// Duxbury folder.
        /// </summary>
        public void testFiles(List<TranslateTable> tables)
        {            
            for (int i = 0; i < tables.Count; i++)
            {
                bool f11 = File.Exists(PathManager.DuxburyTable(tables[i].File1B));
                bool f12 = File.Exists(PathManager.DuxburyTable(tables[i].File1T));                

                bool f21 = File.Exists(PathManager.DuxburyTable(tables[i].File2B));
                bool f22 = File.Exists(PathManager.DuxburyTable(tables[i].File2T));
                
                bool f31 = File.Exists(PathManager.DuxburyTable(tables[i].File3B));
                bool f32 = File.Exists(PathManager.DuxburyTable(tables[i].File3T));

                if ((f11 == false)|| (f12 == false) || (f21 == false) || (f22 == false) || (f31 == false) || (f32 == false))
                {
                }
            }            
        }

        /// <summary>
        /// Returns true only when at least one Lang element was found; XmlReader.Create throws if
        /// List.xml is missing, so check should be called first.
        /// </summary>
        public bool read()
        {            
            TranslateTable cTable = null;
            List<TranslateTable> list = new List<TranslateTable>();

            using (XmlReader reader = XmlReader.Create(PathManager.DuxburyTable("List.xml")))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        String element = reader.Name;

                        // A new Lang element closes the table being filled; the previous table is
                        // added to the list only here or after the loop.
                        if (string.Compare(element, LangTag, true) == 0)
                        {
                            if (cTable != null)
                            {
                                list.Add(cTable);
                            }

                            cTable = new TranslateTable();

                        }
                        else if (string.Compare(element, NameTag, true) == 0)
                        {
                            // Field elements depend on a preceding Lang element, because cTable is
                            // null until one has been read.
                            cTable.Name = reader.ReadString();
                        }
                        else if (string.Compare(element, IdTag, true) == 0)
                        {
                            // A non-numeric value falls back to 0, as it does for ComputerID,
                            // Option and Settings; e.g. "12" gives 12 and "x" gives 0.
                            String data = reader.ReadString();
                            int value = 0;

                            if (int.TryParse(data, out value))
                            {
                                cTable.ID = value;
                            }
                            else
                            {
                                cTable.ID = 0;
                            }
                        }
                        else if (string.Compare(element, ComputerIdTag, true) == 0)
                        {
                            String data = reader.ReadString();
                            int value = 0;

                            if (int.TryParse(data, out value))
                            {
                                // A ComputerID above 0 later makes DBTranslator.translateText use
                                // the computer translator with that number.
                                cTable.ComputerID = value;
                            }
                            else
                            {
                                cTable.ComputerID = 0;
                            }
                        }
                        else if (string.Compare(element, TrBtbTag, true) == 0)
                        {
                            // File1, File2 and File3 are passed to DBTranslator and
                            // DBBackTranslator as the translation table, scanning table and chitab
                            // file, in that order.
                            cTable.File1T = reader.ReadString();
                        }
                        else if (string.Compare(element, BtBtbTag, true) == 0)
                        {
                            cTable.File1B = reader.ReadString();
                        }
                        else if (string.Compare(element, TrSctbTag, true) == 0)
                        {
                            cTable.File2T = reader.ReadString();
                        }
                        else if (string.Compare(element, BtSctTag, true) == 0)
                        {
                            cTable.File2B = reader.ReadString();
                        }
                        else if (string.Compare(element, TrChbTag, true) == 0)
                        {
                            cTable.File3T = reader.ReadString();
                        }
                        else if (string.Compare(element, BtChTag, true) == 0)
                        {
                            cTable.File3B = reader.ReadString();
                        }
                        else if (string.Compare(element, OptionTag, true) == 0)
                        {
                            String data = reader.ReadString();
                            int value = 0;

                            if (int.TryParse(data, out value))
                            {
                                // Bit 0 of Option switches DBTranslator into grade1 mode.
                                cTable.Option = value;
                            }
                            else
                            {
                                cTable.Option = 0;
                            }
                        }
                        else if (string.Compare(element, SettingsTag, true) == 0)
                        {
                            String data = reader.ReadString();
                            int value = 0;

                            if (int.TryParse(data, out value))
                            {
                                cTable.Settings = value;
                            }
                            else
                            {
                                cTable.Settings = 0;
                            }
                        }
                    }
                }

                // The last table has no following Lang element to close it, so it is added here.
                if (cTable != null)
                {
                    list.Add(cTable);
                }

                if (list.Count > 0)
                {
                    this.method = new TranslateMethod(list);
                    method.Name = Name;
                    method.ID = (int)TranslationDicManager.TranslateMethods.tm_Duxbury;

                    testFiles(list);

                    return true;
                }
            }

            return false;
        }
    }
}
