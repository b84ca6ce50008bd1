using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NETCONLib
{
    /// <summary>
    /// A connection as the sharing manager hands it out; it is only passed back to the manager.
    /// </summary>
    [ComImport]
    [Guid("C08956A1-1CD3-11D1-B1C5-00805FC1270E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface INetConnection
    {
    }

    [ComImport]
    [Guid("C08956B8-1CD3-11D1-B1C5-00805FC1270E")]
    [TypeIdentifier]
    public interface INetSharingEveryConnectionCollection : IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// The three members before the configuration indexer (SharingInstalled, EnumPublicConnections,
    /// EnumPrivateConnections) are not called: _VtblGap1_3 keeps their vtable slots.
    /// </summary>
    [ComImport]
    [Guid("C08956B7-1CD3-11D1-B1C5-00805FC1270E")]
    [TypeIdentifier]
    public interface INetSharingManager
    {
        void _VtblGap1_3();

        [DispId(6)]
        INetSharingConfiguration this[[In, MarshalAs(UnmanagedType.Interface)] INetConnection pNetConnection]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(6)]
            get;
        }

        [DispId(7)]
        INetSharingEveryConnectionCollection EnumEveryConnection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(7)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetConnectionProps get_NetConnectionProps([In, MarshalAs(UnmanagedType.Interface)] INetConnection pNetConnection);
    }

    /// <summary>
    /// The HNetCfg.HNetShare object (CLSID 5C63C1AD-3956-4FF8-8486-40034758315B) seen through its
    /// INetSharingManager.
    /// </summary>
    [ComImport]
    [Guid("C08956B7-1CD3-11D1-B1C5-00805FC1270E")]
    [TypeIdentifier]
    public interface NetSharingManager : INetSharingManager
    {
    }
}
