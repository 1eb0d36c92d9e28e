/*
 * Mirrors the native storage-element record that Stat and the element enumerator fill, so the
 * fields must keep their native order and types. pwcsName points to a string the callee allocates,
 * and grfLocksSupported is a plain property over a private field with no added logic.
 */
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Com
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
    internal unsafe struct STATSTG
    {
        internal PWSTR pwcsName;

        internal uint type;

        internal ulong cbSize;

        internal global::System.Runtime.InteropServices.ComTypes.FILETIME mtime;

        internal global::System.Runtime.InteropServices.ComTypes.FILETIME ctime;

        internal global::System.Runtime.InteropServices.ComTypes.FILETIME atime;

        internal STGM grfMode;

        private LOCKTYPE _grfLocksSupported;

        internal LOCKTYPE grfLocksSupported
        {
            get
            {
                return _grfLocksSupported;
            }
            set
            {
                _grfLocksSupported = value;
            }
        }

        internal global::System.Guid clsid;

        internal uint grfStateBits;

        internal uint reserved;
    }
}
