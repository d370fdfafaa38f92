/*
 * Shared single-instance factory that resolves a TranslatorID to a DBTranslator. It finds the
 * Duxbury method in TranslationDicManager and builds the translator from the forward-translation
 * files File1T, File2T and File3T, plus the computer ID and options. It uses the first table whose
 * ID equals id.Table.
 */
namespace MelleZo
{
    class DuxburyTranslatorBuilder
    {
        private static DuxburyTranslatorBuilder _instance = new DuxburyTranslatorBuilder();

        public static DuxburyTranslatorBuilder getInstance()
        {
            if (_instance == null)
            {
                _instance = new DuxburyTranslatorBuilder();
            }
            return _instance;
        }

        private DuxburyTranslatorBuilder()
        {

        }

        /// <summary>
        /// Returns null for non-Duxbury IDs, an unregistered Duxbury method or an unknown table ID;
        /// each successful call opens a new native handle in the DBTranslator constructor.
        /// </summary>
        public ITranslator getTranslator(TranslatorID id)
        {
            if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Duxbury)
            {
                TranslateMethod dux = TranslationDicManager.getInstance().getMethod(TranslationDicManager.TranslateMethods.tm_Duxbury);

                if (dux == null)
                {
                    return null;
                }

                foreach (TranslateTable t in dux.getTables())
                {
                    if (t.ID == id.Table)
                    {
                        return new DBTranslator(id, t.File1T, t.File2T, t.File3T, t.ComputerID, t.Option);
                    }                    
                }
            }            

            return null;
        }
    }
}
