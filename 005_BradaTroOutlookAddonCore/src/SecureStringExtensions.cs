using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Linq.Expressions;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides the ability to store a string in an encrypted form.
    /// </summary>
    public static class SecureStringExtensions
    {

        /// <summary>
        /// Fills a <see cref="SecureString" /> instance with an unsecure string.
        /// </summary>
        /// <param name="secureString">The secure string instance to set.</param>
        /// <param name="plainString">The unsecure string to be copied to the secure string instance.</param>
        public static void SetString(this SecureString secureString, string plainString)
        {
            // Null arguments are rejected before the existing contents are cleared, so a failed
            // call leaves the secure string as it was.
            ArgumentValidator.CheckNotNull(secureString, () => secureString);
            ArgumentValidator.CheckNotNull(plainString, () => plainString);
            // Replaces any earlier contents instead of appending to them. A read-only instance
            // throws here.
            secureString.Clear();
            foreach (char c in plainString)
            {
                secureString.AppendChar(c);
            }
        }

        /// <summary>
        /// Converts a <see cref="SecureString" /> instance to an unsecure (plain) string.
        /// </summary>
        /// <param name="secureString">The secure string instance to convert.</param>
        /// <returns>The corresponding unsecure (plain) string to the given secure string.</returns>
        public static string ToUnsecureString(this SecureString secureString)
        {
            ArgumentValidator.CheckNotNull(secureString, () => secureString);
            IntPtr unmanagedStringPointer = IntPtr.Zero;
            try
            {
                // The plain string produced here is a normal managed string and stays in memory
                // until collected.
                unmanagedStringPointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedStringPointer);
            }

            finally
            {
                // Zeroes the unmanaged copy before freeing it. This runs even when the allocation
                // failed, with the pointer still zero.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedStringPointer);
            }
        }
    }
}
