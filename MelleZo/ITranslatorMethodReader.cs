namespace MelleZo
{
    // interface for commandFile readers (reading translator commands from a file)
    interface ITranslatorMethodReader
    {
       bool check();
        bool read();

        /// <summary>
        /// Meant to be called only after read has returned true.
        /// </summary>
        TranslateMethod getMethdod();
    }
}
