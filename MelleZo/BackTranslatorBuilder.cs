/*
 * Chooses and builds the back translator (braille bytes to text) for a translator ID by handing
 * the ID to the Computer or Duxbury builder according to its method byte. If the method is
 * neither, it takes the first translator ID that TranslationDicManager reports and dispatches that
 * ID the same way. Any step can yield null, so callers must check the result.
 */
namespace MelleZo
{
    class BackTranslatorBuilder
    {
        // singleton
        static BackTranslatorBuilder _instance = new BackTranslatorBuilder();
        public static BackTranslatorBuilder getInstance()
        {
            if (_instance == null)
            {
                _instance = new BackTranslatorBuilder();
            }

            return _instance;
        }

        BackTranslatorBuilder()
        {
        }

        /// <summary>
        /// Builds a SimpleBrfBackTranslator directly and does not look at the ID's method.
        /// </summary>
        public IBackTranslator GetSimpleBrfBackTranslator(TranslatorID id)
        {
            return new SimpleBrfBackTranslator(id);
        }

        public IBackTranslator GetBackTranslator(TranslatorID id)
        {
            if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Computer)
            {
                return ComputerBackTranslatorBuilder.getInstance().getBackTranslator(id);
            }
            else if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Duxbury)
            {
                return DuxburyBackTranslatorBuilder.getInstance().getBackTranslator(id);
            }
            else
            {
                // An unknown method is not treated as an error: the first translator that
                // TranslationDicManager lists is used instead.
                return getFirstBackTranslator();
            }
        }

        private IBackTranslator getFirstBackTranslator()
        {

            // The fallback does not repeat itself, so if this first ID's method is unknown too,
            // the result is null.
            TranslatorID tid = TranslationDicManager.getInstance().getFirstTranslatorID();
            if (tid == null)
                return null;
            if (tid.Method == (byte)TranslationDicManager.TranslateMethods.tm_Computer)
            {
                return ComputerBackTranslatorBuilder.getInstance().getBackTranslator(tid);
            }
            else if (tid.Method == (byte)TranslationDicManager.TranslateMethods.tm_Duxbury)
            {
                return DuxburyBackTranslatorBuilder.getInstance().getBackTranslator(tid);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Goes straight to the Computer tables by table ID, and that lookup falls back to the
        /// first table when the ID is not found.
        /// </summary>
        public IBackTranslator getBackComputerTranslator(int trableID)
        {
            return ComputerBackTranslatorBuilder.getInstance().GetBackTranslatorByTableID(trableID);
        }
    }
}
