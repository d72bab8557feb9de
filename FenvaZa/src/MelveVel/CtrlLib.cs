/*
 * Declares COM interop interfaces, a struct and enums for an audio processing component that
 * exposes controls, endpoints and headphone EQ entries. The runtime binds each interface by its
 * GUID and calls its members through the native vtable. Strings cross the boundary as BSTRs, and
 * interface results come back as runtime-callable wrappers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelveVel
{
    #region ISRSAPOControlEnumerator2
    /// <summary>
    /// For IUnknown-based imported interfaces, members map to vtable slots in declaration order
    /// after the three IUnknown slots, so reordering or inserting members here shifts every later
    /// call.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7AA5821E-CC36-4CDA-8F05-EC2ACEFB568F")]
    public interface ISRSAPOControlEnumerator2 : ISRSAPOControlEnumerator
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        SRSAPOCOMControl GetControlFromName([In, MarshalAs(UnmanagedType.BStr)] string control_name);
    }
    #endregion
    #region ISRSEndpointEnumerator
    [ComImport]
    [Guid("97AF0962-1AF3-46C5-9CF7-CB26B5C80844")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISRSEndpointEnumerator
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        SRSCOMEndpointInfo Next();
        [return: MarshalAs(UnmanagedType.Interface)]
        SRSCOMEndpointInfo GetEndpointFromDevice([In, MarshalAs(UnmanagedType.BStr)] string device_id);
    }
    #endregion
    #region ISRSAPOControl2
    [Guid("833C2AE0-25A5-436F-A1CB-9858D3F55C37")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ISRSAPOControl2 : ISRSAPOControl
    {
        /// <summary>
        /// The getter occupies the slot before the setter, matching the native get/put pair order.
        /// </summary>
        string StrValue
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }
    }
    #endregion
    #region ISRSEndpointInfo,4,5
    [Guid("6E109C9F-E5D2-4F6C-BEC4-D4033C6DC442")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ISRSEndpointInfo
    {
        string RegistryPath
        { [return: MarshalAs(UnmanagedType.BStr)]
            get; }
        [return: MarshalAs(UnmanagedType.Interface)]
        SRSAPOOpModeEnumerator GetOpModeEnumerator();
        NORRELIXOperatingMode OpMode
        { [return: MarshalAs(UnmanagedType.Interface)]
            get;
          [param: MarshalAs(UnmanagedType.Interface)]
          [param: In]
            set; }
        /// <summary>
        /// The enum is passed by value as a 32-bit integer.
        /// </summary>
        void SetConfig([In] SRSAPOEndpointConfig config);
        SRSAPOConfigEnumerator config_enum
        { [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [Guid("BAB8A0C6-7C52-4756-8239-3D224BE8ACFF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ISRSEndpointInfo5 : ISRSEndpointInfo4, ISRSEndpointInfo3, ISRSEndpointInfo2, ISRSEndpointInfo
    {
        /// <summary>
        /// .NET does not place members inherited from base interfaces into this interface's vtable,
        /// so only the members declared here are callable through it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        DTSAPOIntelDSP GetIntelInterface();
    }
    [ComImport]
    [Guid("49716D7B-0ED9-442B-8F8A-BF3826BD9B15")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISRSEndpointInfo4 : ISRSEndpointInfo3, ISRSEndpointInfo2, ISRSEndpointInfo
    {
        /// <summary>
        /// Redeclared because inherited members are not part of this interface's vtable, so this
        /// property occupies its first slot.
        /// </summary>
        string RegistryPath
        { [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        int HeadsetConnected
        {
        get; }
    }

    #endregion
    #region HpeqType struct, IHpeqInfo
    /// <summary>
    /// Field order and 4-byte packing must match the native struct: a BSTR pointer followed by a
    /// 32-bit index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct HpeqType
    {
        [MarshalAs(UnmanagedType.BStr)]
        public String Name; public uint index;
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("D9A5AE7E-65CC-4B5D-ACD0-49F7D5527058")]
    [ComImport]
    public interface IHpeqInfo
    {
        /// <summary>
        /// Exposed to .NET as an indexed property named HPEQInfo.
        /// </summary>
        [IndexerName("HPEQInfo")]
        HpeqType this[[In] uint index]
        {
            get;
        }
        string DtscsName
        {
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }
    }
    #endregion

    #region SRSAPO_XXX enums
    public enum SRSAPOEndpointConfig
    {
        kSRSAPO_EPCfg_None,
        kSRSAPO_EPCfg_DSP,
        /// <summary>
        /// Equals the number of members before it, which is 2.
        /// </summary>
        kSRSAPO_EPCfg_Count
    }
    public enum SRSAPOControlType
    {
        kSRSAPO_Cont_Public,
        kSRSAPO_Cont_Private,
        kSRSAPO_Cont_Default,
        /// <summary>
        /// Equals 3, the number of members before it.
        /// </summary>
        kSRSAPO_Cont_NumControls
    }
    #endregion
}
