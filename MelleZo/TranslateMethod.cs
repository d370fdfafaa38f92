using System.Collections.Generic;

namespace MelleZo
{
    /// <summary>
    /// Represent a translation method
    /// </summary>
    class TranslateMethod
    {
        List<TranslateTable> tableList;

        /// <summary>
        /// With this constructor tableList stays null, so getTables returns null.
        /// </summary>
        public TranslateMethod() { }

        /// <summary>
        /// create a new instance
        /// </summary>
        /// <param name="tableList">the list of avariable translation tables</param>
        public TranslateMethod(List<TranslateTable> tableList)
        {
            this.tableList = tableList;
        }
        public string Name { get; set; }


        /// <summary>
        /// Matches TranslatorID.Method and the TranslateMethods values: 1 computer, 2 Duxbury.
        /// </summary>
        public int ID { get; set; }

        public List<TranslateTable> getTables() { return this.tableList; }
    }
}
