using System.Runtime.InteropServices;

namespace SIMULTAN.Util.Win32Interop
{
    /// <summary>
    /// Functions of the Windows user32.dll
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Moves the mouse cursor to a position on the screen
        /// </summary>
        /// <param name="x">Horizontal screen coordinate in pixels</param>
        /// <param name="y">Vertical screen coordinate in pixels</param>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetCursorPos(int x, int y);
    }
}
