/*
 * Represents the base COM interface as a struct whose single field is the vtable pointer, so any
 * COM object pointer can be viewed as IUnknown*. The QueryInterface overloads either pin
 * references or take the ID from T's Guid attribute, then call the pointer-taking method. The
 * nested Vtbl struct spells out the first three function-table slots.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Com
{
    [Guid("00000000-0000-0000-C000-000000000046")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
    internal unsafe partial struct IUnknown : IComIID
    {
        internal static readonly Guid IID_Guid = new Guid(0, (short)0, (short)0, (byte)192, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)70);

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

        internal HRESULT QueryInterface<T>(out T* ppv)
            where T : unmanaged
        {
            void* pv;
            var guid = typeof(T).GUID;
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

        /// <summary>
        /// Field order is slot order: QueryInterface first, AddRef second, Release third, as the
        /// suffixes show. Reordering the fields would call the wrong native function. Each entry
        /// uses stdcall and takes the object pointer as its first argument.
        /// </summary>
        internal struct Vtbl
        {
            internal unsafe delegate* unmanaged[Stdcall]<IUnknown*, Guid*, void**, HRESULT> QueryInterface_1;
            internal unsafe delegate* unmanaged[Stdcall]<IUnknown*, uint> AddRef_2;
            internal unsafe delegate* unmanaged[Stdcall]<IUnknown*, uint> Release_3;
        }
    }
}
