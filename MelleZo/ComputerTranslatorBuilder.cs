/*
 * Creates ComputerTranslator instances (text to braille) from the Computer method's tables in
 * TranslationDicManager, each reading its table's File1T file. getTranslator needs the Computer
 * method and an exact table ID and otherwise returns null. GetTranslatorByTableID falls back to
 * the first table when no ID matches.
 */
using System.Collections.Generic;

namespace MelleZo
{
    class ComputerTranslatorBuilder
    {
        // singleton
        static ComputerTranslatorBuilder _instance = new ComputerTranslatorBuilder();
        public static ComputerTranslatorBuilder getInstance()
        {
            if (_instance == null)
            {
                _instance = new ComputerTranslatorBuilder();
            }

            return _instance;
        }

        ComputerTranslatorBuilder()
        {
        }

        public ITranslator getTranslator(TranslatorID id)
        {
            // An ID belonging to any other method gives null rather than an error.
            if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Computer)
            {
                TranslateMethod method = TranslationDicManager.getInstance().getMethod(TranslationDicManager.TranslateMethods.tm_Computer);
                if (method == null)
                {
                    return null;
                }

                foreach (TranslateTable table in method.getTables())
                {
                    if (table.ID == id.Table)
                    {
                        return new ComputerTranslator(id, table.File1T);
                    }
                }
            }

            return null;
        }

        public ITranslator GetTranslatorByTableID(int tableID, int tag = 0)
        {
            TranslateMethod method = TranslationDicManager.getInstance().getMethod(TranslationDicManager.TranslateMethods.tm_Computer);
            if (method == null)
            {
                return null;
            }

            List<TranslateTable> tables = method.getTables();

            foreach (TranslateTable table in tables)
            {
                if (table.ID == tableID)
                {
                    // An exact match keeps the caller's tag. The ID is narrowed to ushort and the
                    // tag to byte, so a tag of 256 would become 0.
                    return new ComputerTranslator(new TranslatorID((byte)TranslationDicManager.TranslateMethods.tm_Computer, (ushort)tableID, (byte)tag), table.File1T);
                }
            }

            if (tables.Count > 0)
            {
                // Falls back to the first listed table with tag 0, and returns null only when the
                // method is missing or lists no tables.
                return new ComputerTranslator(new TranslatorID((byte)TranslationDicManager.TranslateMethods.tm_Computer, (ushort)tables[0].ID, (byte)0)
                    , tables[0].File1T);
            }

            return null;
        }
    }
}
