/*
 * Lets managed code walk the elements of a structured-storage object in batches through a native
 * enumerator, which IStorage_unmanaged.EnumElements produces. Like the other interface structs, it
 * holds only the vtable pointer and forwards each overload to the pointer-taking method. Next
 * fills a caller-supplied span of STATSTG records, which stays pinned only for the call.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Com.StructuredStorage
{
    [SupportedOSPlatform("windows5.0")]
    [Guid("0000000D-0000-0000-C000-000000000046")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
    internal unsafe partial struct IEnumSTATSTG_unmanaged : IComIID
    {
        internal static readonly Guid IID_Guid = new Guid(13, (short)0, (short)0, (byte)192, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)70);

        private void** lpVtbl;
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal HRESULT QueryInterface(in Guid riid, out void* ppvObject)
        {
            fixed (void** ppvObjectLocal = &ppvObject)
            {
                fixed (Guid* riidLocal = &riid)
                {
                    return QueryInterface(riidLocal, ppvObjectLocal);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void Next(Span<STATSTG> rgelt, out uint pceltFetched)
        {
            fixed (uint* pceltFetchedLocal = &pceltFetched)
            {
                // The span's length is the count requested, and pceltFetched tells how many
                // records were filled; for example, a 10-element span with 3 elements left yields
                // 3. The caller must free the name in each filled record.
                fixed (STATSTG* _rgelt_local = &rgelt.GetPinnableReference())
                {
                    Next((uint)rgelt.Length, _rgelt_local, pceltFetchedLocal);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void Next(Span<STATSTG> rgelt)
        {
            fixed (STATSTG* _rgelt_local = &rgelt.GetPinnableReference())
            {
                // With no fetched count the caller cannot tell how many records were written. The
                // enumerator contract allows that only when one element is requested, so pass a
                // one-element span.
                Next((uint)rgelt.Length, _rgelt_local, null);
            }
        }

        internal HRESULT QueryInterface<T>(out T* ppv)
            where T : unmanaged
        {
            void* pv;
            var guid = typeof(T).GUID;
            // The interface ID comes from T's Guid attribute; on failure ppv is null and the
            // HRESULT is returned.
            HRESULT result = QueryInterface(&guid, &pv);
            if (result.Succeeded)
            {
                ppv = (T*)pv;
            }
            else
            {
                ppv = null;
            }

            return result;
        }
    }
}
