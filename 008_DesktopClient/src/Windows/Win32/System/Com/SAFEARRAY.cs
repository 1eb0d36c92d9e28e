using System;

namespace Windows.Win32.System.Com
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
    internal unsafe struct SAFEARRAY
    {
        internal ushort cDims;

        internal ADVANCED_FEATURE_FLAGS fFeatures;

        internal uint cbElements;

        internal uint cLocks;

        internal void* pvData;

        internal VariableLengthInlineArray<SAFEARRAYBOUND> rgsabound;

        /// <summary>
        /// Gives the byte size of a header with count bounds, since the struct declares room for
        /// one bound inline.
        /// </summary>
        internal static int SizeOf(int count)
        {
            int size = sizeof(SAFEARRAY); // Size of entire structure with 1-element length header array.

            // Add the size of the additional header bytes for the flexible length array.
            if (count > 1)
            {
                // Example: with count 3, two extra bounds are added beyond the one already inside
                // sizeof(SAFEARRAY). checked turns overflow into an exception rather than a small
                // wrong size.
                size += checked((count - 1) * sizeof(SAFEARRAYBOUND));
            }
            else if (count < 0)
            {
                // Zero and one both return the base size; only negatives are rejected.
                throw new ArgumentOutOfRangeException();
            }

            return size;
        }
    }
}
