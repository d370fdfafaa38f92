/*
 * Shared single-instance factory that turns a TranslatorID into a DBBackTranslator. It looks up
 * the Duxbury method in TranslationDicManager and builds the translator from the back-translation
 * files File1B, File2B and File3B. It uses the first table whose ID equals id.Table.
 */
namespace MelleZo
{
    class DuxburyBackTranslatorBuilder
    {
        private static DuxburyBackTranslatorBuilder _instance = new DuxburyBackTranslatorBuilder();

        public static DuxburyBackTranslatorBuilder getInstance()
        {
            if (_instance == null)
            {
                _instance = new DuxburyBackTranslatorBuilder();
            }
            return _instance;
        }

        private DuxburyBackTranslatorBuilder()
        {

        }

        /// <summary>
        /// Returns null when the method is not Duxbury, when the Duxbury method is not registered,
        /// or when no table matches.
        /// </summary>
        public IBackTranslator getBackTranslator(TranslatorID id)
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
                        return new DBBackTranslator(id, t.File1B, t.File2B, t.File3B, t.ComputerID, t.Option);
                    }                    
                }
            }            

            return null;
        }
    }
}
