/*
 * Wraps a native COM type-library object for managed callers in the same way as
 * ITypeInfo_unmanaged: the only field is the vtable pointer, and each overload converts
 * references, spans and safe handles into raw pointers before forwarding to the pointer-taking
 * method of the same name. GetTypeInfoOfGuid and FindName hand back ITypeInfo_unmanaged pointers,
 * which links the two structs. IsName and FindName take a caller-owned character buffer that must
 * already hold a null terminator and is trimmed after the call. Library attributes obtained
 * through GetLibAttr go back through ReleaseTLibAttr.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Com
{
    [Guid("00020402-0000-0000-C000-000000000046")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
    internal unsafe partial struct ITypeLib_unmanaged : IComIID
    {
        internal static readonly Guid IID_Guid = new Guid(132098, (short)0, (short)0, (byte)192, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)70);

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
        internal void GetTypeInfoType(uint index, out TYPEKIND pTKind)
        {
            fixed (TYPEKIND* pTKindLocal = &pTKind)
            {
                GetTypeInfoType(index, pTKindLocal);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetTypeInfoOfGuid(in Guid guid, out ITypeInfo_unmanaged* ppTinfo)
        {
            fixed (Guid* guidLocal = &guid)
            {
                // Only the Guid is pinned; ppTinfo is forwarded as an out parameter and receives
                // an interface pointer whose reference the caller then holds.
                GetTypeInfoOfGuid(guidLocal, out ppTinfo);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetLibAttr(out TLIBATTR* ppTLibAttr)
        {
            // The TLIBATTR belongs to the library; keep the pointer and return the same block
            // through ReleaseTLibAttr.
            fixed (TLIBATTR** ppTLibAttrLocal = &ppTLibAttr)
            {
                GetLibAttr(ppTLibAttrLocal);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetDocumentation(int index, out SysFreeStringSafeHandle pBstrName, out SysFreeStringSafeHandle pBstrDocString, out uint pdwHelpContext, out SysFreeStringSafeHandle pBstrHelpFile)
        {
            // The handles are assigned first so the out parameters exist even if the call throws;
            // then InitHandle gives each returned BSTR to a handle that frees it on dispose.
            pBstrName = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            pBstrDocString = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            pBstrHelpFile = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            global::Windows.Win32.Foundation.BSTR local_pBstrName;
            global::Windows.Win32.Foundation.BSTR local_pBstrDocString;
            global::Windows.Win32.Foundation.BSTR local_pBstrHelpFile;
            GetDocumentation(index, &local_pBstrName, &local_pBstrDocString, out pdwHelpContext, &local_pBstrHelpFile);
            Marshal.InitHandle(pBstrName, (nint)local_pBstrName);
            Marshal.InitHandle(pBstrDocString, (nint)local_pBstrDocString);
            Marshal.InitHandle(pBstrHelpFile, (nint)local_pBstrHelpFile);
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetDocumentation(int index, out uint pdwHelpContext)
        {
            GetDocumentation(index, null, null, out pdwHelpContext, null);
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void IsName(ref Span<char> szNameBuf, uint lHashVal, out global::Windows.Win32.Foundation.BOOL pfName)
        {
            // A span compares equal to null only when it is empty, so empty spans skip this check.
            // A non-empty span needs a '\0' somewhere: the characters F, o, o throw, while F, o,
            // o, '\0' passes.
            if (szNameBuf != null && szNameBuf.LastIndexOf('\0') == -1)
            {
                throw new ArgumentException("Required null terminator missing.", nameof(szNameBuf));
            }

            fixed (global::Windows.Win32.Foundation.BOOL* pfNameLocal = &pfName)
            {
                fixed (char* _szNameBuf_local = &szNameBuf.GetPinnableReference())
                {
                    // The pinned buffer is wrapped as a PWSTR, so the native method reads the name
                    // from the caller's own memory and may rewrite it there.
                    PWSTR __szNameBuf_local_phrase = new(_szNameBuf_local);
                    IsName(__szNameBuf_local_phrase, lHashVal, pfNameLocal);
                    // Afterwards the span is cut to the PWSTR's Length, so the caller's ref span
                    // covers the string the callee left in the buffer rather than the whole
                    // buffer.
                    szNameBuf = szNameBuf.Slice(0, __szNameBuf_local_phrase.Length);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void FindName(ref Span<char> szNameBuf, uint lHashVal, out ITypeInfo_unmanaged* ppTInfo, out int rgMemId, ref ushort pcFound)
        {
            if (szNameBuf != null && szNameBuf.LastIndexOf('\0') == -1)
            {
                throw new ArgumentException("Required null terminator missing.", nameof(szNameBuf));
            }

            // ppTInfo and rgMemId each hold a single element, so no more than one result may be requested.
            if (pcFound > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(pcFound));
            }

            fixed (char* _szNameBuf_local = &szNameBuf.GetPinnableReference())
            {
                PWSTR __szNameBuf_local_phrase = new(_szNameBuf_local);
                // pcFound is ref: it goes in as the number of results wanted and comes back as the
                // number found, here 0 or 1.
                FindName(__szNameBuf_local_phrase, lHashVal, out ppTInfo, out rgMemId, ref pcFound);
                // Trimmed as in IsName, so the span ends where the PWSTR's Length says the name
                // ends.
                szNameBuf = szNameBuf.Slice(0, __szNameBuf_local_phrase.Length);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void ReleaseTLibAttr(in TLIBATTR pTLibAttr)
        {
            // Pass the dereferenced pointer from GetLibAttr, not a copy, because the pinned
            // address is what goes back to the library.
            fixed (TLIBATTR* pTLibAttrLocal = &pTLibAttr)
            {
                ReleaseTLibAttr(pTLibAttrLocal);
            }
        }

        internal HRESULT QueryInterface<T>(out T* ppv)
            where T : unmanaged
        {
            void* pv;
            // The interface ID comes from T's Guid attribute; a failed HRESULT leaves ppv null and
            // is returned, not thrown.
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
    }
}
