/*
 * Describes one device operation. The ActionType chosen at construction is read-only, while the
 * count, text, byte arrays and file are optional payload that can be set afterwards.
 */
using System;

namespace MelleZo
{
    class FCPAction
    {
        public enum ActionType
        {
            at_OpenPort,
            at_ClosePort,
            at_OpenFCP,
            at_CloseFCP,
            at_GetFileList,
            at_Download,
            at_Upload,
            at_Delete,
            at_Change,
            at_GetFileListLong,
            at_GetDeviceInfo
        }

        private ActionType type;

        public ActionType Type
        {
            get { return type; }
        }      

        public FCPAction(ActionType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Sets Text together with the type.
        /// </summary>
        public FCPAction(ActionType type, String text)
        {
            this.type = type;
            this.Text = text;
        }

        public int ActionCount { get; set; }
        public String Text { get; set; }
        public byte[] Array { get; set; }
        public byte[] Guid { get; set; }
        public InterialFile	File { get; set; }
    }
}
