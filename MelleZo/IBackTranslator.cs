namespace MelleZo
{
    // Interface for back translation
    interface IBackTranslator
    {
        /// <summary>
        /// Returns false when the file could not be translated.
        /// </summary>
        bool translateFile(InterialFile file);
        string translateBraille(byte[] braille);

        TranslatorID getTranslationID(); // returns the current translator's ID

        /// <summary>
        /// Call once the translator is no longer needed.
        /// </summary>
        void close(); // function is used for releasing resources
    }
}
