/*
 * Declares user32 functions through P/Invoke, along with the flag constants they take. BannerForm
 * ORs AW_ flags into AnimateWindow, for example AW_ACTIVATE | AW_CENTER | AW_HOR_NEGATIVE to open
 * and AW_HIDE | AW_CENTER | AW_HOR_POSITIVE to close.
 */
using System;
using System.Runtime.InteropServices;

namespace CalveRen
{
    public class WinAPI
    {
        /// <summary>
        /// Takes a window handle, a duration in milliseconds (BannerForm passes 200) and the
        /// combined AW_ flags.
        /// </summary>
        [DllImport("user32.Dll", CharSet = CharSet.Auto)]
        public static extern Int32 AnimateWindow(IntPtr hwand, Int32 dwTime, Int32 dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool DestroyIcon(System.IntPtr handle);

        [DllImport("USER32.DLL", EntryPoint = "BroadcastSystemMessageA", ExactSpelling = true,
            CharSet = CharSet.Unicode, SetLastError = true, CallingConvention =
            CallingConvention.StdCall)]
        public static extern int BroadcastSystemMessage(int dwFlags,
            ref int pdwRecipients, int uiMessage, int wParam, int lParam);

        /// <summary>
        /// Returns a message id for a string that is the same in every process, usable as uiMessage
        /// in BroadcastSystemMessage.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "RegisterWindowMessageA", ExactSpelling = true,
            CharSet = CharSet.Ansi, SetLastError = true, CallingConvention =
            CallingConvention.StdCall)]
        public static extern int RegisterWindowMessage(string pString);

        public const int AW_HOR_POSITIVE = 0x00000001;
        public const int AW_HOR_NEGATIVE = 0x00000002;
        public const int AW_VER_POSITIVE = 0x00000004;
        public const int AW_VER_NEGATIVE = 0x00000008;
        public const int AW_CENTER = 0x00000010;
        public const int AW_HIDE = 0x00010000;
        public const int AW_ACTIVATE = 0x00020000;
        public const int AW_SLIDE = 0x00040000;
        public const int AW_BLEND = 0x00080000;

        /// <summary>
        /// These BSF and BSM values feed BroadcastSystemMessage's dwFlags and pdwRecipients
        /// arguments.
        /// </summary>
        public const byte BSF_IGNORECURRENTTASK = 0x00000002;
        public const byte BSF_POSTMESSAGE = 0x00000010;
        public const byte BSM_APPLICATIONS = 0x00000008;


    }
}
