// Stand-in for MelveVel, the maker's APO COM server, which cannot be had here. The interfaces that
// 002's CtrlLib.cs declares are built into this assembly beside it; this file holds the rest, with
// only the members that FenvaZa (002) and cynora (003) call. The coclasses are plain classes.
// Its endpoints are the Render endpoints that carry the APO, as DeviceSupport's AudioSupport finds
// them; everything else lives in each endpoint's APO key (HKLM, the path in the endpoint's
// {7A8B74C8-FA66-4460-8542-D6119C59E9D4},0 property), which a run or a test seeds:
//   <apo path>                    NorrelixApoTechDllPath   REG_SZ, not empty: the APO is installed
//                                 NorrelixApoCurrOpMode    REG_BINARY, UTF-8 name of the current mode (OpMode)
//                                 NorrelixApoEndpointConfig REG_DWORD, written by SetConfig
//                                 IntelDspModule, IntelDspDll REG_SZ, the Intel DSP plug-in, if any
//   <apo path>\Config             a REG_SZ per config entry ("Product Name", "Default Internal", ...)
//   <apo path>\OpModes\<n>        one key per operating mode, n = 0, 1, 2... in enumeration order:
//                                 Name REG_SZ ("ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo"),
//                                 APOEnable REG_DWORD (1 when absent)
//   <apo path>\OpModes\<n>\kSRSAPO_Cont_Public (or another SRSAPOControlType name)
//                                 a value per control: REG_DWORD (Value) or REG_SZ (StrValue)
//   Software\NORRELIX Labs\HPEQ\<DTSCS name>   a REG_SZ per headphone EQ: value name its ID, data its name
// Values set on modes and controls are written there, so they last per operating mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DeviceSupport;
using Microsoft.Win32;

namespace MelveVel
{
    public interface ISRSEndpointInfo2 : ISRSEndpointInfo { }
    public interface ISRSEndpointInfo3 : ISRSEndpointInfo2 { }
    public interface ISRSAPOControl { }
    public interface ISRSAPOControlEnumerator { }
    public interface IDTSAPOIntelDSP { }

    public interface IDTSAPOIntelDSP2 : IDTSAPOIntelDSP
    {
        void GetModuleInfo(out string module_name, out string dll_name);
    }

    /// <summary>
    /// Registry access of the stand-in. Read and Write take the lock DeviceSupport's watcher threads
    /// poll under (Mono's registry shares one entry between the open keys of a path); the
    /// AudioSupport queries take it themselves.
    /// </summary>
    internal static class ApoRegistry
    {
        internal static T Read<T>(string path, Func<RegistryKey, T> read)
        {
            lock (Registry.LocalMachine)
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                return key == null ? default(T) : read(key);
        }

        internal static void Write(string path, string name, object value)
        {
            lock (Registry.LocalMachine)
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                key.SetValue(name, value);
        }

        internal static T Support<T>(Func<AudioSupport, T> query)
        {
            using (AudioSupport support = new AudioSupport())
                return query(support);
        }
    }

    public class SRSAPOSystem
    {
        /// <summary>Nothing to load: every call reads the registry as it is then.</summary>
        public void InitializeSystem(string config) { }
        public NORRELIXEndpointEnumerator EnumerateNORRELIXEndpoints() { return new NORRELIXEndpointEnumerator(); }
        public NORRELIXEndpointEnumerator EnumerateSRSEndpoints() { return new NORRELIXEndpointEnumerator(); }
    }

    public class NORRELIXEndpointEnumerator : ISRSEndpointEnumerator
    {
        private readonly string[] paths;
        private int next;

        internal NORRELIXEndpointEnumerator()
        {
            string list = ApoRegistry.Support(support => support.GetAllRALMEDEXApoEndpointsApoRegPaths());
            paths = (list ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public SRSCOMEndpointInfo Next() { return next < paths.Length ? new SRSCOMEndpointInfo(paths[next++]) : null; }

        /// <summary>The endpoint whose Render endpoint name device_id holds, or null.</summary>
        public SRSCOMEndpointInfo GetEndpointFromDevice(string device_id)
        {
            string path = paths.FirstOrDefault(p => ApoRegistry.Support(support =>
            {
                string guid = support.GetEndpointGuidFromAPOEndpoint(p);
                return guid != "" && device_id.IndexOf(guid, StringComparison.OrdinalIgnoreCase) != -1;
            }));
            return path == null ? null : new SRSCOMEndpointInfo(path);
        }
    }

    public class SRSCOMEndpointInfo : ISRSEndpointInfo5
    {
        internal SRSCOMEndpointInfo(string registry_path) { RegistryPath = registry_path; }

        public string RegistryPath { get; private set; }

        public SRSAPOOpModeEnumerator GetOpModeEnumerator() { return new SRSAPOOpModeEnumerator(RegistryPath + @"\OpModes"); }

        /// <summary>The mode named by NorrelixApoCurrOpMode, null when it names none.</summary>
        public NORRELIXOperatingMode OpMode
        {
            get
            {
                string name = ApoRegistry.Support(support => support.GetCurrentModeFromAPOEndpoint(RegistryPath));
                SRSAPOOpModeEnumerator modes = GetOpModeEnumerator();
                NORRELIXOperatingMode mode;
                while ((mode = modes.Next()) != null && mode.Name != name) { }
                return mode;
            }
            set { ApoRegistry.Write(RegistryPath, "NorrelixApoCurrOpMode", Encoding.UTF8.GetBytes(value.Name)); }
        }

        public void SetConfig(SRSAPOEndpointConfig config) { ApoRegistry.Write(RegistryPath, "NorrelixApoEndpointConfig", (int)config); }

        public SRSAPOConfigEnumerator config_enum { get { return new SRSAPOConfigEnumerator(RegistryPath + @"\Config"); } }

        /// <summary>1 when the endpoint's form factor is headphones or a headset.</summary>
        public int HeadsetConnected
        {
            get
            {
                FormFactor form_factor = ApoRegistry.Support(support => support.GetEndpointFormFactorFromApoEpRegPath(RegistryPath));
                return (form_factor == FormFactor.kHeadphone || form_factor == FormFactor.kHEADSET) ? 1 : 0;
            }
        }

        public DTSAPOIntelDSP GetIntelInterface()
        {
            return ApoRegistry.Read(RegistryPath, key => key.GetValue("IntelDspModule") == null ? null
                : new DTSAPOIntelDSP((string)key.GetValue("IntelDspModule"), (string)key.GetValue("IntelDspDll")));
        }
    }

    public class SRSAPOOpModeEnumerator
    {
        private readonly Queue<NORRELIXOperatingMode> modes = new Queue<NORRELIXOperatingMode>();

        internal SRSAPOOpModeEnumerator(string path)
        {
            lock (Registry.LocalMachine)
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                if (key == null)
                    return;
                foreach (string n in key.GetSubKeyNames().OrderBy(int.Parse))
                    using (RegistryKey mode = key.OpenSubKey(n))
                        modes.Enqueue(new NORRELIXOperatingMode(path + @"\" + n, (string)mode.GetValue("Name")));
            }
        }

        public NORRELIXOperatingMode Next() { return modes.Count > 0 ? modes.Dequeue() : null; }
    }

    public class SRSOperatingMode
    {
        private readonly string path;

        internal SRSOperatingMode(string path, string name) { this.path = path; Name = name; }

        public string Name { get; private set; }

        public int APOEnable
        {
            get { return ApoRegistry.Read(path, key => Convert.ToInt32(key.GetValue("APOEnable", 1))); }
            set { ApoRegistry.Write(path, "APOEnable", value); }
        }

        public SRSAPOControlEnumerator this[SRSAPOControlType type] { get { return new SRSAPOControlEnumerator(path + @"\" + type); } }
    }

    /// <summary>The name 003 and the endpoint interface use for an operating mode.</summary>
    public class NORRELIXOperatingMode : SRSOperatingMode
    {
        internal NORRELIXOperatingMode(string path, string name) : base(path, name) { }
    }

    public class SRSAPOControlEnumerator : ISRSAPOControlEnumerator2
    {
        private readonly string path;

        internal SRSAPOControlEnumerator(string path) { this.path = path; }

        /// <summary>Null when the mode has no such control.</summary>
        public SRSAPOCOMControl GetControlFromName(string control_name)
        {
            return ApoRegistry.Read(path, key => key.GetValue(control_name) == null ? null : new SRSAPOCOMControl(path, control_name));
        }
    }

    public class SRSAPOCOMControl : ISRSAPOControl2
    {
        private readonly string path, name;

        internal SRSAPOCOMControl(string path, string name) { this.path = path; this.name = name; }

        public int Value
        {
            get { return ApoRegistry.Read(path, key => Convert.ToInt32(key.GetValue(name))); }
            set { ApoRegistry.Write(path, name, value); }
        }

        public string StrValue
        {
            get { return ApoRegistry.Read(path, key => Convert.ToString(key.GetValue(name))); }
            set { ApoRegistry.Write(path, name, value); }
        }
    }

    public class SRSAPOConfigEnumerator
    {
        private readonly string path;

        internal SRSAPOConfigEnumerator(string path) { this.path = path; }

        /// <summary>ArgumentException when the endpoint has no such entry.</summary>
        public SRSAPOConfigProperty this[string name]
        {
            get
            {
                string value = ApoRegistry.Read(path, key => (string)key.GetValue(name));
                if (value == null)
                    throw new ArgumentException("No config entry " + name, "name");
                return new SRSAPOConfigProperty(value);
            }
        }
    }

    public class SRSAPOConfigProperty
    {
        internal SRSAPOConfigProperty(string value) { Value = value; }
        public string Value { get; private set; }
    }

    /// <summary>The headphone EQ list of a DTSCS file, by ascending ID; reading past its end throws.</summary>
    public class CoHpeq : IHpeqInfo
    {
        private HpeqType[] entries = new HpeqType[0];

        public HpeqType this[uint index] { get { return entries[index]; } }

        public string DtscsName
        {
            set
            {
                entries = ApoRegistry.Read(@"Software\NORRELIX Labs\HPEQ\" + value, key => key.GetValueNames()
                    .Select(id => new HpeqType { Name = (string)key.GetValue(id), index = uint.Parse(id) })
                    .OrderBy(entry => entry.index).ToArray()) ?? new HpeqType[0];
            }
        }
    }

    public class DTSAPOIntelDSP : IDTSAPOIntelDSP2
    {
        private readonly string module_name, dll_name;

        internal DTSAPOIntelDSP(string module_name, string dll_name) { this.module_name = module_name; this.dll_name = dll_name; }

        public void GetModuleInfo(out string module_name, out string dll_name)
        {
            module_name = this.module_name;
            dll_name = this.dll_name;
        }
    }
}
