namespace MelleZo
{
    // interface of Computer or Duxbury translators
    interface ITranslator
    {
        /// <summary>
        /// Returns false when the file could not be translated.
        /// </summary>
        bool translateFile(InterialFile file);
        byte[] translateText(string text);

        TranslatorID getTranslationID(); // returns the current translator's ID

        /// <summary>
        /// Call once the translator is no longer needed.
        /// </summary>
        void close(); // function is used for releasing resources
    }
}
