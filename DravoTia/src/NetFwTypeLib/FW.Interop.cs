/*
 * Declares local COM interop views of the Windows Firewall policy and rule interfaces, each with
 * only some of its members. TypeIdentifier together with the matching GUID lets the runtime treat
 * each view as equivalent to the firewall API's own interface type, so the GUIDs must stay exactly
 * as given. The accessors carry MethodImpl runtime flags and have no managed body, so calls go to
 * the underlying COM object through its vtable; each _VtblGap member stands for as many slots of
 * the members left out as its name ends with.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// CurrentProfileTypes reports the active firewall profiles as a bit mask, and Rules gives the
    /// collection of rules.
    /// </summary>
    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), TypeIdentifier]
    public interface INetFwPolicy2
    {
        // Properties (get only)
        [DispId(1)]
        int CurrentProfileTypes { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)] get; }
        void _VtblGap1_10();
        /// <summary>
        /// The rule collection is marshalled as a COM interface pointer.
        /// </summary>
        [DispId(7)]
        INetFwRules Rules { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), TypeIdentifier]
    public interface INetFwRule
    {
        // Properties (set & get)
        [DispId(1)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// The derived interface redeclares Name with the same dispatch id, which hides the base member
    /// in C#.
    /// </summary>
    [ComImport, Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C"), TypeIdentifier]
    public interface INetFwRule2 : INetFwRule
    {
        // Properties (set & get)
        [DispId(1)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        void _VtblGap1_2();
        [DispId(3)]
        string ApplicationName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        void _VtblGap2_2();
        /// <summary>
        /// Protocol holds an IANA protocol number, such as 6 for TCP or 17 for UDP.
        /// </summary>
        [DispId(5)]
        int Protocol { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)] [param: In] set; }
        /// <summary>
        /// LocalPorts is a string, so it can hold several ports or ranges separated by commas.
        /// </summary>
        [DispId(6)]
        string LocalPorts { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(6)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(6)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        void _VtblGap3_14();
        [DispId(14)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(14)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(14)] [param: In] set; }
        void _VtblGap4_2();
        /// <summary>
        /// Profiles is a bit mask of the firewall profiles that the rule applies to.
        /// </summary>
        [DispId(16)]
        int Profiles { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(16)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(16)] [param: In] set; }
        void _VtblGap5_2();
        [DispId(18)]
        NET_FW_ACTION_ Action { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(18)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(18)] [param: In] set; }
    }
}
