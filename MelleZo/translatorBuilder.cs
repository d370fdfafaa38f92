/*
 * Chooses the translator factory from a TranslatorID's method byte: tm_Computer goes to
 * ComputerTranslatorBuilder and tm_Duxbury to DuxburyTranslatorBuilder. Any other method falls
 * back to the first loaded method's first table with tag 0. The result is null when no loaded
 * method has a table or when that first method is neither kind.
 */
namespace MelleZo
{
    class TranslatorBuilder
    {
        private static TranslatorBuilder _instance = new TranslatorBuilder();

        private TranslatorBuilder()
        {

        }
        public static TranslatorBuilder getInstance()
        {
            if (_instance == null)
            {
                _instance = new TranslatorBuilder();
            }
            return _instance;
        }

        public ITranslator getSimpleBrfTranslator(TranslatorID id)
        {
            // Builds a SimpleBrfTranslator directly, without the method dispatch.
            return new SimpleBrfTranslator(id);
        }

        public ITranslator getTranslator(TranslatorID id)
        {
            if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Computer)
            {
                return ComputerTranslatorBuilder.getInstance().getTranslator(id);
            }
            else if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Duxbury)
            {
                return DuxburyTranslatorBuilder.getInstance().getTranslator(id);
            }
            return getFirstTranslator();
        }

        private ITranslator getFirstTranslator()
        {
            TranslatorID id = TranslationDicManager.getInstance().getFirstTranslatorID();
            if (id == null)
            {
                return null;
            }
            if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Computer)
            {
                return ComputerTranslatorBuilder.getInstance().getTranslator(id);
            }
            else if (id.Method == (byte)TranslationDicManager.TranslateMethods.tm_Duxbury)
            {
                return DuxburyTranslatorBuilder.getInstance().getTranslator(id);
            }
            return null;
        }

        public ITranslator getComputerTranslator(int trableID)
        {
            // Always asks for tag 0 with the given table ID.
            return ComputerTranslatorBuilder.getInstance().GetTranslatorByTableID(trableID, 0);
        }
    }
}
