/*
 * Singleton that keeps the always-ask flag in memory and opens a new TranslateMode window with
 * ShowDialog, which blocks until the window closes. TranslateMode sets this flag after loading the
 * saved settings and again on OK.
 */
using System;

namespace MelleZo
{
    class ShowTranslateModeDialog
    {
        private static ShowTranslateModeDialog _instance = new ShowTranslateModeDialog();

        private Boolean showalways = false;
        public static ShowTranslateModeDialog getInstance()
        {
            if (_instance == null)
            {
                _instance = new ShowTranslateModeDialog();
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
