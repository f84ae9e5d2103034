/*
 * Declares two kernel32 imports. GetSystemDefaultLCID returns the system default locale
 * identifier, and GenerateConsoleCtrlEvent sends a console control signal to a process group.
 * ConsoleCtrlEvent follows the Windows numbering, where logoff is 5 and shutdown 6.
 */
namespace De.Selveria.ZRobocopy.Robo.Jobs
{
    using System.Runtime.InteropServices;
    using System.Security;

    [SuppressUnmanagedCodeSecurity]
    internal static class UnmanagedApi
    {
        [DllImport("kernel32.dll", SetLastError = false)]
        internal static extern int GetSystemDefaultLCID();

        // ["Control-C", "Control-Break", "Control-Close" (alt f4), "Control-Logoff", "Control-Shutdown"
        internal enum ConsoleCtrlEvent { CTRL_C, CTRL_BREAK, CTRL_CLOSE, CTRL_LOGOFF = 5, CTRL_SHUTDOWN }

        // GenerateConsoleCtrlEvent
        // http://msdn.microsoft.com/en-us/library/ms683155(VS.85).aspx
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GenerateConsoleCtrlEvent(ConsoleCtrlEvent sigevent, int dwProcessGroupId);
    }
}
