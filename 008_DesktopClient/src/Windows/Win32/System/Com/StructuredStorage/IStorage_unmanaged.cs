/*
 * Exposes a native structured-storage object, a container of named streams and sub-storages, to
 * managed code. The struct holds only the vtable pointer. Each overload pins its managed arguments
 * (strings, in references, spans) and forwards to the pointer-taking method of the same name, with
 * pins lasting only for that call. Streams and storages that it creates or opens come back as raw
 * IStream_unmanaged and IStorage_unmanaged pointers, and EnumElements returns an
 * IEnumSTATSTG_unmanaged that yields STATSTG records. Reserved arguments are either passed through
 * from the caller or filled with zero or null here.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Com.StructuredStorage
{
    [SupportedOSPlatform("windows5.0")]
    [Guid("0000000B-0000-0000-C000-000000000046")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
    internal unsafe partial struct IStorage_unmanaged : IComIID
    {
        internal static readonly Guid IID_Guid = new Guid(11, (short)0, (short)0, (byte)192, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)70);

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
        internal void CreateStream(string pwcsName, STGM grfMode, uint reserved1, uint reserved2, out IStream_unmanaged* ppstm)
        {
            // fixed on a string yields a pointer to its first character, and a .NET string keeps a
            // '\0' after its characters, so the native side gets a null-terminated name. A null
            // string gives a null pointer.
            fixed (char* _pwcsName_local = pwcsName)
            {
                CreateStream(_pwcsName_local, grfMode, reserved1, reserved2, out ppstm);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void OpenStream(string pwcsName, STGM grfMode, uint reserved2, out IStream_unmanaged* ppstm)
        {
            fixed (char* _pwcsName_local = pwcsName)
            {
                // The second native argument is passed as null, so only grfMode and reserved2 come
                // from the caller.
                OpenStream(_pwcsName_local, null, grfMode, reserved2, out ppstm);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void CreateStorage(string pwcsName, STGM grfMode, uint reserved1, uint reserved2, out IStorage_unmanaged* ppstg)
        {
            fixed (char* _pwcsName_local = pwcsName)
            {
                CreateStorage(_pwcsName_local, grfMode, reserved1, reserved2, out ppstg);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void OpenStorage(string pwcsName, IStorage_unmanaged* pstgPriority, STGM grfMode, in ushort* snbExclude, uint reserved, out IStorage_unmanaged* ppstg)
        {
            // The address of the caller's snbExclude pointer is pinned and passed, so the native
            // side receives a pointer to that pointer; pstgPriority goes through unchanged.
            fixed (ushort** _snbExclude_local = &snbExclude)
            {
                fixed (char* _pwcsName_local = pwcsName)
                {
                    OpenStorage(_pwcsName_local, pstgPriority, grfMode, _snbExclude_local, reserved, out ppstg);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void CopyTo([global::System.Runtime.InteropServices.Optional]ReadOnlySpan<Guid> rgiidExclude, in ushort* snbExclude, IStorage_unmanaged* pstgDest)
        {
            fixed (ushort** _snbExclude_local = &snbExclude)
            {
                // An empty rgiidExclude pins to a null pointer with count 0, so no interfaces are
                // excluded; a span of two Guids passes count 2 and their address.
                fixed (Guid* _rgiidExclude_local = &rgiidExclude.GetPinnableReference())
                {
                    CopyTo((uint)rgiidExclude.Length, _rgiidExclude_local, _snbExclude_local, pstgDest);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void MoveElementTo(string pwcsName, IStorage_unmanaged* pstgDest, string pwcsNewName, uint grfFlags)
        {
            // The nesting order of the fixed blocks does not affect argument order, which stays
            // name, destination, new name, flags.
            fixed (char* _pwcsNewName_local = pwcsNewName)
            {
                fixed (char* _pwcsName_local = pwcsName)
                {
                    MoveElementTo(_pwcsName_local, pstgDest, _pwcsNewName_local, grfFlags);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void EnumElements(out IEnumSTATSTG_unmanaged* ppenum)
        {
            // The reserved arguments are fixed at 0, null and 0 here, so callers only receive the
            // enumerator.
            EnumElements(0u, null, 0u, out ppenum);
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void DestroyElement(string pwcsName)
        {
            fixed (char* _pwcsName_local = pwcsName)
            {
                DestroyElement(_pwcsName_local);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void RenameElement(string pwcsOldName, string pwcsNewName)
        {
            // Both names are pinned for the call, and the old name stays first in the native call
            // despite being pinned second.
            fixed (char* _pwcsNewName_local = pwcsNewName)
            {
                fixed (char* _pwcsOldName_local = pwcsOldName)
                {
                    RenameElement(_pwcsOldName_local, _pwcsNewName_local);
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void SetElementTimes(string pwcsName, in global::System.Runtime.InteropServices.ComTypes.FILETIME pctime, in global::System.Runtime.InteropServices.ComTypes.FILETIME patime, in global::System.Runtime.InteropServices.ComTypes.FILETIME pmtime)
        {
            // The three times are pinned from modification time inward but passed in creation,
            // access, modification order. The name is pinned last and passed first.
            fixed (global::System.Runtime.InteropServices.ComTypes.FILETIME* _pmtime_local = &pmtime)
            {
                fixed (global::System.Runtime.InteropServices.ComTypes.FILETIME* _patime_local = &patime)
                {
                    fixed (global::System.Runtime.InteropServices.ComTypes.FILETIME* _pctime_local = &pctime)
                    {
                        fixed (char* _pwcsName_local = pwcsName)
                        {
                            SetElementTimes(_pwcsName_local, _pctime_local, _patime_local, _pmtime_local);
                        }
                    }
                }
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void SetClass(in Guid clsid)
        {
            fixed (Guid* _clsid_local = &clsid)
            {
                SetClass(_clsid_local);
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void Stat(out STATSTG pstatstg, uint grfStatFlag)
        {
            // pstatstg is pinned while the callee fills it. grfStatFlag decides whether pwcsName
            // is filled, and when it is, the caller owns that string and must free it.
            fixed (STATSTG* _pstatstg_local = &pstatstg)
            {
                Stat(_pstatstg_local, grfStatFlag);
            }
        }

        internal HRESULT QueryInterface<T>(out T* ppv)
            where T : unmanaged
        {
            void* pv;
            var guid = typeof(T).GUID;
            // As in the other interface structs, the ID comes from T's Guid attribute, and a
            // failed HRESULT leaves ppv null.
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
