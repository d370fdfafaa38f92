/*
 * Singleton that keeps an always-ask flag in memory and opens a new TranslateMode window modally;
 * TranslateMode updates ShowTranslateModeDialog's flag, not this one.
 */
using System;

namespace MelleZo
{
    class ShowTransModeDialog
    {
        private static ShowTransModeDialog _instance = new ShowTransModeDialog();

        private Boolean showalways = false;
        public static ShowTransModeDialog getInstance()
        {
            if (_instance == null)
            {
                _instance = new ShowTransModeDialog();
            }
            return _instance;
        }
        public void SetAlways(Boolean always)
        {
            showalways = always;
        }
        public Boolean GetAlways()
        {
            return showalways;
        }
        public void ShowDialog()
        {
            TranslateMode trmode = new TranslateMode();
            trmode.ShowDialog();
        }
    }
}
