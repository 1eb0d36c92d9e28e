/*
 * Copies a SecureString into unmanaged Unicode memory, exposes its pointer, and wipes and frees
 * that memory on release.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Sellerex
{
    internal class SecureStringHandle : SafeHandle
    {
        /// <summary>
        /// A null password gives a zero handle, which IsInvalid reports, so ReleaseHandle is
        /// skipped.
        /// </summary>
        public SecureStringHandle(SecureString password) :
            base(password == null ? IntPtr.Zero : Marshal.SecureStringToGlobalAllocUnicode(password), ownsHandle: true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        public IntPtr Value => handle;

        protected override bool ReleaseHandle()
        {
            Marshal.ZeroFreeGlobalAllocUnicode(handle);

            handle = IntPtr.Zero;

            return true;
        }
    }
}
