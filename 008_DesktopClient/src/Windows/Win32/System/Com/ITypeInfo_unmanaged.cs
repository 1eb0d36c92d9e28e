/*
 * Gives managed code a typed view of a native COM type-information object. The struct's only field
 * is the vtable pointer, so a pointer to the struct is the COM object pointer itself. Each
 * overload turns friendlier arguments (in/out references, spans, safe handles) into raw pointers
 * and forwards them to the pointer-taking method of the same name. Pins made with fixed last only
 * for that call. String results come back as SysFreeStringSafeHandle objects that own the native
 * strings, and attribute blocks from GetTypeAttr go back through ReleaseTypeAttr.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Com
{
    [Guid("00020401-0000-0000-C000-000000000046")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
    internal unsafe partial struct ITypeInfo_unmanaged : IComIID
    {
        internal static readonly Guid IID_Guid = new Guid(132097, (short)0, (short)0, (byte)192, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)70);

        /// <summary>
        /// The struct's layout must match a COM object, whose first pointer-sized word points at
        /// its function table, so this one field is all the instance data there can be.
        /// </summary>
        private void** lpVtbl;
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal HRESULT QueryInterface(in Guid riid, out void* ppvObject)
        {
            // Both arguments are pinned so the native method sees addresses that cannot move
            // during the call.
            fixed (void** ppvObjectLocal = &ppvObject)
            {
                fixed (Guid* riidLocal = &riid)
                {
                    return QueryInterface(riidLocal, ppvObjectLocal);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetTypeAttr(out TYPEATTR* ppTypeAttr)
        {
            // The callee writes a pointer to a TYPEATTR that it owns; the caller reads through it
            // and must later give the same block back with ReleaseTypeAttr.
            fixed (TYPEATTR** ppTypeAttrLocal = &ppTypeAttr)
            {
                GetTypeAttr(ppTypeAttrLocal);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetNames(int memid, Span<global::Windows.Win32.Foundation.BSTR> rgBstrNames, out uint pcNames)
        {
            // The span's length is passed as the capacity, and pcNames receives how many entries
            // were written; for example, a span of 4 for a member with two names yields 2. An
            // empty span pins to a null pointer with capacity 0. Each filled BSTR is the caller's
            // to free.
            fixed (global::Windows.Win32.Foundation.BSTR* rgBstrNamesLocal = &rgBstrNames.GetPinnableReference())
            {
                GetNames(memid, rgBstrNamesLocal, (uint)rgBstrNames.Length, out pcNames);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetImplTypeFlags(uint index, out IMPLTYPEFLAGS pImplTypeFlags)
        {
            fixed (IMPLTYPEFLAGS* pImplTypeFlagsLocal = &pImplTypeFlags)
            {
                GetImplTypeFlags(index, pImplTypeFlagsLocal);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetIDsOfNames(ReadOnlySpan<global::Windows.Win32.Foundation.PWSTR> rgszNames, out int pMemId)
        {
            fixed (global::Windows.Win32.Foundation.PWSTR* rgszNamesLocal = &rgszNames.GetPinnableReference())
            {
                GetIDsOfNames(rgszNamesLocal, (uint)rgszNames.Length, out pMemId);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetDocumentation(int memid, out SysFreeStringSafeHandle pBstrName, out SysFreeStringSafeHandle pBstrDocString, out uint pdwHelpContext, out SysFreeStringSafeHandle pBstrHelpFile)
        {
            // The owning handles start at zero and are assigned before the native call, so every
            // out parameter is set even if that call throws; until InitHandle runs they hold
            // nothing to free.
            pBstrName = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            pBstrDocString = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            pBstrHelpFile = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            global::Windows.Win32.Foundation.BSTR local_pBstrName;
            global::Windows.Win32.Foundation.BSTR local_pBstrDocString;
            global::Windows.Win32.Foundation.BSTR local_pBstrHelpFile;
            // The callee fills three local BSTRs, and the help context goes straight into the
            // caller's out parameter.
            GetDocumentation(memid, &local_pBstrName, &local_pBstrDocString, out pdwHelpContext, &local_pBstrHelpFile);
            // InitHandle moves each returned BSTR into its handle, after which disposing the
            // handle frees the string; the caller must dispose all three.
            Marshal.InitHandle(pBstrName, (nint)local_pBstrName);
            Marshal.InitHandle(pBstrDocString, (nint)local_pBstrDocString);
            Marshal.InitHandle(pBstrHelpFile, (nint)local_pBstrHelpFile);
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetDocumentation(int memid, out uint pdwHelpContext)
        {
            // Passing null for the three string slots requests only the help context, so no
            // handles are needed.
            GetDocumentation(memid, null, null, out pdwHelpContext, null);
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetDllEntry(int memid, INVOKEKIND invKind, out SysFreeStringSafeHandle pBstrDllName, out SysFreeStringSafeHandle pBstrName, out ushort pwOrdinal)
        {
            // Same pattern as GetDocumentation: the handles are created first, the native call
            // writes into locals, then InitHandle gives each string to a handle that the caller
            // disposes.
            pBstrDllName = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            pBstrName = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            global::Windows.Win32.Foundation.BSTR local_pBstrDllName;
            global::Windows.Win32.Foundation.BSTR local_pBstrName;
            GetDllEntry(memid, invKind, &local_pBstrDllName, &local_pBstrName, out pwOrdinal);
            Marshal.InitHandle(pBstrDllName, (nint)local_pBstrDllName);
            Marshal.InitHandle(pBstrName, (nint)local_pBstrName);
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetDllEntry(int memid, INVOKEKIND invKind, out ushort pwOrdinal)
        {
            // Only the ordinal is requested; the DLL and entry names are skipped by passing null.
            GetDllEntry(memid, invKind, null, null, out pwOrdinal);
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void AddressOfMember(int memid, INVOKEKIND invKind, out void* ppv)
        {
            fixed (void** ppvLocal = &ppv)
            {
                AddressOfMember(memid, invKind, ppvLocal);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void CreateInstance(IUnknown* pUnkOuter, in Guid riid, out void* ppvObj)
        {
            // pUnkOuter is passed through unchanged (null when not aggregating), and the new
            // object's interface pointer for riid lands in ppvObj.
            fixed (void** ppvObjLocal = &ppvObj)
            {
                fixed (Guid* riidLocal = &riid)
                {
                    CreateInstance(pUnkOuter, riidLocal, ppvObjLocal);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void GetMops(int memid, out SysFreeStringSafeHandle pBstrMops)
        {
            // As with the other string-returning overloads, the handle is created before the call
            // and filled with the returned BSTR afterwards.
            pBstrMops = new SysFreeStringSafeHandle(IntPtr.Zero, ownsHandle: true);
            global::Windows.Win32.Foundation.BSTR local_pBstrMops;
            GetMops(memid, &local_pBstrMops);
            Marshal.InitHandle(pBstrMops, (nint)local_pBstrMops);
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void ReleaseTypeAttr(in TYPEATTR pTypeAttr)
        {
            // Pinning the in reference passes its address back, so the caller must pass the
            // dereferenced pointer from GetTypeAttr, as in ReleaseTypeAttr(*p). A copied TYPEATTR
            // would send the copy's address instead.
            fixed (TYPEATTR* pTypeAttrLocal = &pTypeAttr)
            {
                ReleaseTypeAttr(pTypeAttrLocal);
            }
        }

        internal HRESULT QueryInterface<T>(out T* ppv)
            where T : unmanaged
        {
            void* pv;
            // typeof(T).GUID reads the Guid attribute on T; for example, T = ITypeLib_unmanaged
            // gives the identifier on that struct's declaration.
            var guid = typeof(T).GUID;
            HRESULT result = QueryInterface(&guid, &pv);
            // On failure ppv is set to null, so a caller never reads an unassigned pointer; the
            // HRESULT is returned rather than thrown.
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
