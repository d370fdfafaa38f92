/*
 * Keeps the process-wide list of translation methods and the default translator ID. init rebuilds
 * the list by checking a ComputerMethodReader and then a DuxburyMethodReader, adding each method
 * that reads without error, so the computer method comes first when both are present. getMethod
 * finds a method by ID, and getFirstTranslatorID derives a fallback ID from the first method.
 */
using System.Collections.Generic;

namespace MelleZo
{
    class TranslationDicManager
    {
        public enum TranslateMethods
        {
            /// <summary>
            /// These values are the method IDs stored in TranslatorID.Method and compared with
            /// TranslateMethod.ID.
            /// </summary>
            tm_None = 0, tm_Computer = 1, tm_Duxbury = 2
        }

        private static TranslationDicManager _instance = new TranslationDicManager();
        private static TranslatorID defaultID = new TranslatorID((byte)TranslateMethods.tm_Computer, 1, 0);
        private List<TranslateMethod> methods = new List<TranslateMethod>();

        private TranslationDicManager() {

        }
        public static TranslationDicManager getInstance()
        {
            if (_instance == null)
            {
                _instance = new TranslationDicManager();
            }
            return _instance;
        }
        public List<TranslateMethod> getMethods()
        {
            return this.methods;
        }
        public TranslateMethod getMethod(TranslateMethods method)
        {
            foreach (TranslateMethod m in this.methods)
            {
                // Linear search in which the first match wins; null means no loaded method has
                // that ID.
                if (m.ID == (int)method) return m;
            }
            return null;
        }

        public static TranslatorID DefaultID
        {
            get { return defaultID; }
            set { defaultID = value; }
        }

        public TranslatorID getFirstTranslatorID()
        {
            if (this.methods.Count > 0)
            {
                List<TranslateTable> tables = this.methods[0].getTables();
                if (tables.Count > 0)
                {
                    // Tag is always 0 here; for example, a first method with ID 1 whose first
                    // table has ID 5 gives TranslatorID(1, 5, 0).
                    return new TranslatorID((byte)this.methods[0].ID, (ushort)tables[0].ID, 0);
                }
            }

            return null;
        }

        /// <summary>
        /// Init the list of translation methods
        /// </summary>
        public void init() {
            // A new list object is created, so a list obtained earlier from getMethods keeps its
            // old contents.
            this.methods = new List<TranslateMethod>();

            ComputerMethodReader cmr = new ComputerMethodReader();
            this.methods.Clear();

            try
            {
                if (cmr.check())
                {
                    cmr.read();
                    this.methods.Add(cmr.getMethdod());
                }
            }
            catch(System.Exception e)
            {
                // Each reader has its own try, so a failure in one still lets the other add its
                // method; the log call is skipped when there is no FCPControler instance.
                FCPControler.getInstance()?.log("TDM", 1, e);
            }

            DuxburyMethodReader dmr = new DuxburyMethodReader();

            try
            {
                if (dmr.check())
                {
                    dmr.read();
                    this.methods.Add(dmr.getMethdod());
                }
            }
            catch (System.Exception e)
            {
                FCPControler.getInstance()?.log("TDM", 0, e);
            }
        }
    }
}
