/*
 * An immutable notification handed to FCPManager subscribers, made up of a kind from EventType, a
 * numeric id and a text description; FCPManager raises it for port state, for DataProcessor
 * feedback, and for events forwarded from PortManager.
 */
using System;

namespace FCPLibrary
{
    public class FCPEvent
    {
        public enum EventType
        {
            et_PortConnected,
            et_PortDisconnected,
            et_PortOpenError,
            et_StartFCPOK,
            et_StartFCPError,
            et_GetFileListOK,
            et_GetFileListError,
            et_StopFCPOK,
            et_StopFCPError,
            et_ChangeFileOK,
            et_ChangeFileError,
            et_DeleteFileOK,
            et_DeleteFileError,
            et_DownloadFileOK,
            et_DownloadFileError,
            et_UploadFileOK,
            et_UploadFileError,
            et_dpFeedback,
            et_Timing,
            et_GetDeviceInfoOK,
            et_GetDeficeInfoError,
            et_PortDetected,
            et_Aborted
        }
        private int _id;
        string _descriptin;
        EventType _type;
        public FCPEvent(EventType type, int id, string description)
        {
            _type = type;
            _id = id;            
            _descriptin = description;
        }

        public EventType Type
        {
            get
            {
                return _type;
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
        }
        public string Description
        {
            get
            {
                return _descriptin;
            }
        }

        /// <summary>
        /// The id is printed as four uppercase hex digits, e.g. et_PortConnected with id 26 and
        /// text "Port Opened" gives "et_PortConnected 001A Port Opened".
        /// </summary>
        public override String ToString()
        {
            return _type.ToString() + " " + _id.ToString("X4") + " " + _descriptin;

        }
    }
}
