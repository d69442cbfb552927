/*
 * Installs a low-level keyboard hook and turns Ctrl+F11 into a request to lock the app. Init
 * registers LowLevelKeyboardProc, which calls App.Lock when it sees F11 with Ctrl held. UnInstall
 * removes the hook at exit.
 */
using System;
using System.Runtime.InteropServices;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Views.Wnds;

namespace Q.MainExecute
{
    public class ShortcutKey
    {
        #region shortcut
        /// <summary>
        /// Managed layout of the record Windows passes to a low-level keyboard hook; only vkCode is
        /// read here.
        /// </summary>
        public struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            int scanCode;
            public int flags;
            int time;
            int dwExtraInfo;
        }
        public delegate int LowLevelKeyboardProcDelegate(int nCode, int wParam,
            ref KBDLLHOOKSTRUCT lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto,
             CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr SetWindowsHookEx(int idHook,
            LowLevelKeyboardProcDelegate lpfn, IntPtr hMod, int dwThreadId);
        [DllImport("user32.dll", CharSet = CharSet.Auto,
           CallingConvention = CallingConvention.StdCall)]
        public static extern short GetKeyState(int vKey);
        [DllImport("user32.dll", CharSet = CharSet.Auto,
             CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(IntPtr hHook);
        [DllImport("user32.dll", CharSet = CharSet.Auto,
             CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int hHook, int nCode,
            int wParam, ref KBDLLHOOKSTRUCT lParam);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(IntPtr path);

        /// <summary>
        /// 13 is the Windows id for a low-level keyboard hook.
        /// </summary>
        static int WhKeyboardLl = 13;
        public static IntPtr hHook;
        /// <summary>
        /// Keeps the delegate referenced so the garbage collector cannot free it while Windows
        /// still calls it.
        /// </summary>
        static LowLevelKeyboardProcDelegate _hookProc;

        public static void Init()
        {
            IntPtr hInstance = GetModuleHandle(IntPtr.Zero);
            _hookProc = LowLevelKeyboardProc;
            // With thread id 0 the hook sees keys typed in any application, not just this one.
            hHook = SetWindowsHookEx(WhKeyboardLl, _hookProc, hInstance, 0);
        }
        public static void UnInstall()
        {
            UnhookWindowsHookEx(hHook);
        }
        public static int LowLevelKeyboardProc(int nCode, int wParam,
            ref KBDLLHOOKSTRUCT lParam)
        {
            if (nCode >= 0)
            {
                // 256, 260 and 261 are WM_KEYDOWN, WM_SYSKEYDOWN and WM_SYSKEYUP; == binds tighter
                // than |, so the test reads as 256 or (260 or 261).
                if (wParam == 256 || wParam == 260 | wParam == 261)
                {
                    const int vkF11 = 0x7A;
                    // 0x11 is Ctrl; a negative state means its high (down) bit is set.
                    if (GetKeyState(0x11) < 0)
                    {
                        if (lParam.vkCode == vkF11)
                        {
                            ((App.Current) as App).Lock();
                        }
                    }
                }
            }
            // The message is passed on in every case, so Ctrl+F11 still reaches other programs
            // after it triggers the lock.
            return CallNextHookEx(0, nCode, wParam, ref lParam);
        }
        #endregion
    }
}
