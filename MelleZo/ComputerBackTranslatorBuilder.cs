/*
 * Creates ComputerBackTranslator instances from the Computer method's table list held by
 * TranslationDicManager, and gives each one its table's File1B file. getBackTranslator needs an
 * exact table match and otherwise returns null, while GetBackTranslatorByTableID falls back to the
 * first table.
 */
using System.Collections.Generic;

namespace MelleZo
{
    class ComputerBackTranslatorBuilder
    {
        // singleton
        static ComputerBackTranslatorBuilder _instance = new ComputerBackTranslatorBuilder();
        public static ComputerBackTranslatorBuilder getInstance()
        {
            if (_instance == null)
            {
                _instance = new ComputerBackTranslatorBuilder();
            }

            return _instance;
        }

        ComputerBackTranslatorBuilder()
        {
        }

        public IBackTranslator getBackTranslator(TranslatorID id)
        {
            if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Computer)
            {
                TranslateMethod method = TranslationDicManager.getInstance().getMethod(TranslationDicManager.TranslateMethods.tm_Computer);
                if (method == null)
                {
                    return null;
                }

                // Tables are scanned in list order and the first matching ID wins, so when an ID
                // is repeated only its first table is ever used.
                foreach (TranslateTable table in method.getTables())
                {
                    if (table.ID == id.Table)
                    {
                        return new ComputerBackTranslator(id, table.File1B);
                    }
                }
            }

            return null;
        }

        public IBackTranslator GetBackTranslatorByTableID(int tableID, int tag = 0)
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
                    // The caller's tag is kept only on an exact match. The ID is narrowed to
                    // ushort, so 70000 would be stored as 4464.
                    return new ComputerBackTranslator(new TranslatorID((byte)TranslationDicManager.TranslateMethods.tm_Computer, (ushort)tableID, (byte)tag), table.File1B);
                }
            }

            if (tables.Count > 0)
            {
                // When nothing matches, the first table is used with tag 0, so the translator's ID
                // can differ from the one requested. The result is null only when the method is
                // missing or has no tables.
                return new ComputerBackTranslator(new TranslatorID((byte)TranslationDicManager.TranslateMethods.tm_Computer, (ushort)tables[0].ID, (byte)0)
                    , tables[0].File1B);
            }

            return null;
        }
    }
}
