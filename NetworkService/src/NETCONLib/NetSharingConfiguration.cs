/*
 * Declares embedded COM interop views of Windows connection-sharing objects: one yields a network
 * connection's GUID and name as BSTR strings, the other reports whether Internet Connection
 * Sharing is on and in which role, and turns it off or on as public or private.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NETCONLib
{
    /// <summary>
    /// ComImport with TypeIdentifier binds this local interface to the COM type of the same GUID,
    /// so members must stay in native order and keep their DispIds.
    /// </summary>
    [ComImport]
    [Guid("F4277C95-CE5B-463D-8167-5662D9BCAA72")]
    [TypeIdentifier]
    public interface INetConnectionProps
    {
        [DispId(1)]
        string Guid
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
        }

        [DispId(2)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
        }
    }

    [ComImport]
    [Guid("C08956B6-1CD3-11D1-B1C5-00805FC1270E")]
    [TypeIdentifier]
    public interface INetSharingConfiguration
    {
        [DispId(1)]
        bool SharingEnabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        [DispId(2)]
        tagSHARINGCONNECTIONTYPE SharingConnectionType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void DisableSharing();

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EnableSharing([In] tagSHARINGCONNECTIONTYPE Type);
    }

    [TypeIdentifier("43e734ca-043d-4a70-9a2c-a8f254063d91", "NETCONLib.tagSHARINGCONNECTIONTYPE")]
    public enum tagSHARINGCONNECTIONTYPE
    {
        /// <summary>
        /// Values must match the native enumeration.
        /// </summary>
        ICSSHARINGTYPE_PUBLIC = 0,
        ICSSHARINGTYPE_PRIVATE = 1,
    }
}
