/*
 * Declares managed COM interop views of two shell interfaces, a memory allocator and a shell
 * folder, each bound to its interface ID and based on IUnknown. Every method carries PreserveSig,
 * so failures come back as int HRESULT return values instead of exceptions, and callers must check
 * them. Item ID lists and returned interface pointers travel as raw IntPtr values, which the
 * marshaler does not track or free.
 */
using System;
using System.Runtime.InteropServices;

namespace ShellLib
{
    #region IMalloc
    /// <summary>
    /// With InterfaceIsIUnknown, calls go by vtable slot, so the method order here must match the
    /// native interface exactly.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000002-0000-0000-C000-000000000046")]
    public interface IMalloc
    {
        [PreserveSig]
        System.IntPtr Alloc(uint cb);
        [PreserveSig]
        System.IntPtr Realloc(System.IntPtr pv, uint cb);
        [PreserveSig]
        void Free(System.IntPtr pv);
        [PreserveSig]
        uint GetSize(System.IntPtr pv);
        [PreserveSig]
        short DidAlloc(System.IntPtr pv);
        [PreserveSig]
        void HeapMinimize();
    }
    #endregion

    #region IShellFolder
    /// <summary>
    /// Member order defines the vtable slots and must not change; inserting, removing or reordering
    /// a method shifts every later call to the wrong slot.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214E6-0000-0000-C000-000000000046")]
    public interface IShellFolder
    {

        /// <summary>
        /// pdwAttributes is in and out: the caller passes the attribute bits it wants, and the call
        /// writes back their values.
        /// </summary>
        [PreserveSig]
        int ParseDisplayName(
               IntPtr hwnd,
               IntPtr pbc,
               [MarshalAs(UnmanagedType.LPWStr)]
               string pszDisplayName,
               ref uint pchEaten,
               out IntPtr ppidl,
               ref uint pdwAttributes);

        [PreserveSig]
        int EnumObjects(
            IntPtr hwnd,
            int grfFlags,
            out IntPtr ppenumIDList);

        /// <summary>
        /// ppv comes back as a raw interface pointer that the caller must wrap or release.
        /// </summary>
        [PreserveSig]
        int BindToObject(
            IntPtr pidl,
            IntPtr pbc,
            Guid riid,
            out IntPtr ppv);

        [PreserveSig]
        int BindToStorage(
            IntPtr pidl,
            IntPtr pbc,
            Guid riid,
            out IntPtr ppv);

        /// <summary>
        /// On success the code part of the HRESULT, not its sign as an error, carries the
        /// comparison: negative, zero or positive.
        /// </summary>
        [PreserveSig]
        int CompareIDs(
            int lParam,
            IntPtr pidl1,
            IntPtr pidl2);

        [PreserveSig]
        int CreateViewObject(
            IntPtr hwndOwner,
            Guid riid,
            out IntPtr ppv);

        // Be sure to correctly set apidl as an [In] parameter; otherwise,
        // the marshaller will assume it is [In, Out]. The PIDL will be
        // freed twice and the end result is usually a crash.
        [PreserveSig]
        int GetAttributesOf(
            uint cidl,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            IntPtr[] apidl,
            ref uint rgfInOut);

        [PreserveSig]
        int GetUIObjectOf(
            IntPtr hwndOwner,
            uint cidl,
            IntPtr[] apidl,
            Guid riid,
            ref uint rgfReserved,
            out IntPtr ppv);

        /// <summary>
        /// uFlags selects which form of the name is returned in the ShellApi.STRRET.
        /// </summary>
        [PreserveSig]
        int GetDisplayNameOf(
            IntPtr pidl,
            uint uFlags,
            out ShellApi.STRRET pName);

        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl,
               [MarshalAs(UnmanagedType.LPWStr)]
		string pszName,
	       uint uFlags, out IntPtr ppidlOut);

    }
    #endregion
}
