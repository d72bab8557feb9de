/*
 * Declares the shell32 call that gives the running process an explicit AppUserModelID, which the
 * taskbar uses for grouping.
 */
using System.Runtime.InteropServices;

namespace Win32Helpers
{
    public static class Shell
    {
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
