using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Helper methods for <see cref="SecureString"/>
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Compares the contents of two secure strings without creating managed copies of them.
        /// The unmanaged copies are cleared before they are released.
        /// </summary>
        /// <param name="a">The first string</param>
        /// <param name="b">The second string</param>
        /// <returns>True when both hold the same characters (or both are null)</returns>
        public static bool SecureEquals(this SecureString a, SecureString b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            if (a.Length != b.Length)
                return false;

            IntPtr pa = IntPtr.Zero, pb = IntPtr.Zero;
            try
            {
                pa = Marshal.SecureStringToGlobalAllocUnicode(a);
                pb = Marshal.SecureStringToGlobalAllocUnicode(b);
                bool equal = true;
                // Every character is compared, so the time does not tell where the strings differ
                for (int i = 0; i < a.Length; i++)
                    equal &= Marshal.ReadInt16(pa, i * 2) == Marshal.ReadInt16(pb, i * 2);
                return equal;
            }
            finally
            {
                if (pa != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(pa);
                if (pb != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(pb);
            }
        }
    }
}
