/*
 * Declares the P/Invoke entry points of the native brltrn.dll library that DBTranslator uses to
 * open, run and release a translation handle.
 */
using System;
using System.Runtime.InteropServices;

namespace MelleZo
{
    class DuxburyLib
    {
        /*
          Function : Version of BRLTRN library.

          Parameter :
            None.
         */
        [DllImport("brltrn.dll")]
        public static extern UInt16 BRLTRN_Version();

        /// <summary>
        /// Overload that also returns the major and minor numbers through its ref arguments.
        /// </summary>
        [DllImport("brltrn.dll")]
        public static extern UInt16 BRLTRN_Version(ref UInt16 major, ref UInt16 minor);

        /// <summary>
        /// Strings are marshalled as UTF-16 and the new handle is written to lpHandleRet;
        /// DBTranslator treats a return of 0 as success.
        /// </summary>
        [DllImport("brltrn.dll")]
        public static extern ushort BRLTRN_CreateW(
            [MarshalAs(UnmanagedType.LPWStr)]String lpTranslationTable,
            [MarshalAs(UnmanagedType.LPWStr)]String lpScanningTable,
            ref IntPtr lpHandleRet,
            [MarshalAs(UnmanagedType.LPWStr)]String lpLicenseFile,
            [MarshalAs(UnmanagedType.LPWStr)]String lpChiTab);

        /// <summary>
        /// Input must be zero-terminated; Output is marshalled in and out so the translated codes
        /// come back, and OutputSize gives its capacity in codes.
        /// </summary>
        [DllImport("brltrn.dll")]
        public static extern ushort BRLTRN_TranslateString(
            IntPtr lpHandleRet,
            [In][MarshalAs(UnmanagedType.LPArray)]ushort[] Input,
            [In][Out][MarshalAs(UnmanagedType.LPArray)]ushort[] Output,
            ushort OutputSize,
            ushort InputCursorPos,
            ref ushort minor);

        /// <summary>
        /// Releases a handle created by BRLTRN_CreateW.
        /// </summary>
        [DllImport("brltrn.dll")]
        public static extern ushort BRLTRN_Destroy(IntPtr lpHandleRet);        
        
    }
}
