/*
 * Runs as a Windows service that tracks each APO endpoint in audio_notify_list. Each entry holds
 * the endpoint object, an AudioNotify listener given this service as its callback target, and the
 * APO registry path. OnStart fills the list from the endpoint enumerator and a registry path list,
 * then applies an operating mode per form factor. Notification handlers filter for APO endpoints,
 * check the list and start workers through BeginInvoke; these reapply a mode to a tracked entry or
 * add the new endpoint. ChangeOpModeOnSpeakerTypeChange picks a saved or config-default mode and
 * applies it only when the endpoint offers that exact name.
 */
using DeviceSupport;
using Microsoft.Win32;
using MelveVel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace cynora
{
    /// <summary>
    /// Implements NotificationCallback, whose methods below are where AudioNotify listeners report
    /// endpoint events; every listener in this class is constructed with this instance.
    /// </summary>
    public class Service1 : ServiceBase, NotificationCallback
    {
        #region CynoRa Variables

        /// <summary>
        /// Signatures for the workers the handlers start with BeginInvoke, so the lookups and mode
        /// changes run on a pool thread; found carries the handler's list check and chooses whether
        /// the worker reapplies a mode or enumerates and adds the endpoint.
        /// </summary>
        private delegate void DispatchDefaultDeviceChangedDelegate(string device_id, bool found);
        private delegate void DispatchDeviceAdded(string device_id, bool found);

        /// <summary>
        /// One tracked endpoint. As a struct it is copied by foreach and by the list indexer, so an
        /// entry cannot be edited in place; the code adds whole entries, removes them by index or
        /// clears the list.
        /// </summary>
        private struct EndpointInfo
        {
            /// <summary>
            /// Null for entries OnStart adds from the registry path list; handlers match only
            /// entries where this is set, and SpeakerTypeChangedInRegistry enumerates endpoints to
            /// find one for such entries.
            /// </summary>
            public SRSCOMEndpointInfo endpoint_info;
            /// <summary>
            /// Listener for this endpoint; the handlers compare its RegistryPath with the braced
            /// tail of a device id to find the entry.
            /// </summary>
            public AudioNotify audio_notify;
            /// <summary>
            /// Full APO registry path of the endpoint, used for substring removal on not-present,
            /// as the prefix of the Unplug value name, and for form-factor and device-id lookups.
            /// </summary>
            public string apo_reg_path;
        }

        private delegate void DispatchDeviceStateDelegate(string device_id, EndpointDeviceState dwNewState, bool found);

        /// <summary>
        /// Value names under the app key for the last mode used per speaker type;
        /// StoreCurrentOpModeInRegistry writes them and ChangeOpModeOnSpeakerTypeChange reads them
        /// back as the preferred mode.
        /// </summary>
        private const string kRegInternal = "Internal";
        private const string kRegExternal = "External";
        private const string kRegHeadphones = "Headphones";
        /// <summary>
        /// Shared by OnStart, the handlers and the workers; the workers hold the lock on
        /// Registry.LocalMachine while they walk or add to it.
        /// </summary>
        private List<EndpointInfo> audio_notify_list = new List<EndpointInfo>();
        /// <summary>
        /// Set by InitEndpoints and kept for the service's life; the workers and
        /// SpeakerTypeChangedInRegistry build their own system objects instead.
        /// </summary>
        private SRSAPOSystem apo_system = null;
        /// <summary>
        /// Fallback listener with an empty path, created by OnStart when nothing is tracked or on a
        /// not-present event, and disposed and cleared when DeviceAddedDelegate tracks a new
        /// endpoint.
        /// </summary>
        private AudioNotify audio_notify_temp = null;
        private System.ComponentModel.IContainer components;

        #endregion


        #region Service1 methods

        /// <summary>
        /// Only names the service; endpoints are enumerated and listeners created in OnStart.
        /// </summary>
        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts from the endpoint's own HeadsetConnected flag, then lets a vendor registry value
        /// override it when the registry path carries the matching vendor id; the two overrides are
        /// checked in turn, so a path matching both keeps the second result.
        /// </summary>
        public bool IsHeadsetConnected(SRSCOMEndpointInfo ei)
        {
            // Returned as is when ei does not implement ISRSEndpointInfo4, since the cast then
            // throws before any read.
            bool headsetConnected = true;
            using AudioSupport audio_support = new AudioSupport();
            try
            {
                ISRSEndpointInfo4 ei4 = (ISRSEndpointInfo4)ei;
                headsetConnected = (ei4.HeadsetConnected != 0);
                if (audio_support.IsVendorID(ei4.RegistryPath, "VEN_111D"))
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\IDT\State", false))
                    {
                        if (key != null)
                        {
                            // A missing key or value keeps the endpoint's flag; a present value
                            // counts as connected only when its text is exactly "1".
                            object val = key.GetValue("HP");
                            if (val != null)
                            {
                                headsetConnected = (val.ToString().CompareTo("1") == 0);
                            }
                        }
                    }
                }

                if (audio_support.IsVendorID(ei4.RegistryPath, "VEN_14F1"))
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\NORRELIX Labs\APO", false))
                    {
                        if (key != null)
                        {
                            // This value is unboxed as int: 2 means connected and any other
                            // integer means not; a non-integer value throws InvalidCastException,
                            // which the catch below absorbs, keeping the result set so far.
                            object val = key.GetValue("{66E88EA2-A239-4E1F-82FF-2F45359AEC94},9");
                            if (val != null)
                            {
                                headsetConnected = ((int)val == 2) ? true : false;
                            }
                        }
                    }
                }
            }
            catch (InvalidCastException /*Don't need to do anything fancy*/){ }
            return headsetConnected;
        }

        /// <summary>
        /// Called on the notification thread. Removed and not-present states are handled inline.
        /// For every other state the endpoint must carry an APO, and only an active state is passed
        /// on to RalmedexApoDeviceStateChanged.
        /// </summary>
        public void DeviceStateChanged(string device_id, EndpointDeviceState dwNewState)
        {

            // A removed or not present device is not handled any further.
            if (dwNewState == EndpointDeviceState.DURemoved ||
                dwNewState == EndpointDeviceState.DUNotPresent)
            {
                // Not-present prunes the list and restarts the fallback listener; removed only
                // returns.
                if (dwNewState == EndpointDeviceState.DUNotPresent)
                {
                    if (audio_notify_list.Count > 0)
                    {
                        // Keeps the id from its last '{' onward, e.g. "{a}.{b}" gives "{b}"; an id
                        // with no '{' gives -1 and Substring throws on this notification thread.
                        string reg_path_guid = device_id.Substring(device_id.LastIndexOf('{'));
                        for (int i = 0; i < audio_notify_list.Count; ++i)
                        {
                            // Substring match, since the stored value is a full registry path that
                            // contains the braced key somewhere within it.
                            if (audio_notify_list[i].apo_reg_path.Contains(reg_path_guid))
                            {
                                // Only the first entry whose path contains the key is removed;
                                // breaking right away also avoids walking indices shifted by
                                // RemoveAt. Its listener is disposed on another thread, as this
                                // callback may run on that listener's own thread.
                                new Action(audio_notify_list[i].audio_notify.Dispose).BeginInvoke(null, null);
                                audio_notify_list.RemoveAt(i);
                                break;
                            }
                        }
                    }

                    //from OnStart logic to catch potentially missed devices.
                    if (audio_notify_temp == null)
                    {
                        // Unlike per-endpoint listeners, this one gets an empty path and false for
                        // the last flag; it is created only if none exists.
                        audio_notify_temp = new AudioNotify(this, "", true, false);
                    }
                }
                return;
            }
            
            // The braced tail is the key that both IsAPOInstalledonMMDevice and the list match
            // use.
            string endpoint = device_id.Substring(device_id.LastIndexOf('{'));
            bool found = false;
            using (var audioSupport = new AudioSupport())
            {
                // Only respond to devices that have an APO installed on them
                if (!audioSupport.IsAPOInstalledonMMDevice(endpoint))
                {
                    return;
                }

                if (audio_notify_list.Count>0)
                {
                    foreach (var i in audio_notify_list)
                    {
                        // A match needs the listener path equal to the tail and a set
                        // endpoint_info; entries without one are passed over, so found stays false
                        // and the worker will enumerate.
                        if (i.audio_notify.RegistryPath.Equals(endpoint))
                        {
                            if (i.endpoint_info != null)
                            {
                                // Unplugged for a tracked endpoint saves the current mode and ends
                                // here, so no worker runs; the return follows the null check, so
                                // this holds even when the key cannot be created.
                                if (dwNewState == EndpointDeviceState.DUUnplugged)
                                {
                                    using (var appRegKey = GetAppRegKey(true))
                                    {
                                        if (appRegKey != null)
                                        {
                                            // Value name is the APO path with Unplug appended,
                                            // e.g. path P gives "PUnplug", holding the mode name
                                            // at the moment of unplug.
                                            string reg_value_name = i.apo_reg_path + "Unplug";
                                            appRegKey.SetValue(reg_value_name, i.endpoint_info.OpMode.Name);
                                        }
                                        return;
                                    }
                                }
                                // A tracked endpoint that is the default device gets no worker
                                // from this method.
                                if (audioSupport.IsDefaultEndpoint(device_id))
                                {
                                    return;
                                }
                                //Both of these criteria (endpoint matching and its endpoint_info of SRSCOMEndpointInfo not being null) means
                                //the current device is active and curated by RALMEDEX
                                found = true;
                                break;
                            }
                        }
                    } // end of audio_notify_list iteration
                } // end of audio_notify_list iteration

                // The wait applies only to an untracked endpoint turning active; tracked ones
                // reach the worker at once.
                if (!found)
                {
                    // Use the useless call to Sleep() method here to allow the operating system to block this thread 
                    // and allow Windows to create and register the device that had just now been plugged-in.  
                    // Otherwise the following code would fail in obtaining the EndpointFromDevice() required below
                    if (dwNewState == EndpointDeviceState.DUStateActive)
                    {
                        Thread.Sleep(400);
                    }
                }
            } //using (AudioSupport audioSupport = new AudioSupport())

            // Move this into a separate thread that executes independently 
            if (dwNewState == EndpointDeviceState.DUStateActive)
            {
                // Only active states start a worker; an untracked unplug or any other state ends
                // after the checks above.
                new DispatchDeviceStateDelegate(RalmedexApoDeviceStateChanged).BeginInvoke(device_id, dwNewState, found,null,null);
            }
        }

        /// <summary>
        /// Worker on a pool thread. With found set it reapplies the mode to the first tracked
        /// match; otherwise a new system object resolves device_id to its endpoint, a mode is
        /// applied and the endpoint is tracked. Both branches skip the default endpoint, and
        /// exceptions are swallowed, so a failure before the Add leaves the list as it was.
        /// </summary>
        public void RalmedexApoDeviceStateChanged(string device_id, EndpointDeviceState dwNewState, bool found)
        {
            string endpoint = device_id.Substring(device_id.LastIndexOf('{'));
            try
            {
                // Found;  search the pre-existing list
                if ((audio_notify_list.Count>0)&found)
                {
                    // The callbacks walk and change the list under the registry lock that
                    // AudioNotify's watchers call them under, so the workers take it too.
                    lock (Registry.LocalMachine)
                    foreach (var i in audio_notify_list)
                    {
                        if (i.audio_notify.RegistryPath.Equals(endpoint))
                        {
                            if (i.endpoint_info != null)
                            {
                                using (var audioSupport = new AudioSupport())
                                {
                                    if (!audioSupport.IsDefaultEndpoint(device_id))
                                    {
                                        // The form factor comes from the stored APO path; Unknown
                                        // leaves the mode alone.
                                        var formFactor = audioSupport.GetEndpointFormFactorFromApoEpRegPath(i.apo_reg_path);
                                        if (formFactor!=FormFactor.Unknown)
                                        {
                                            ChangeOpModeOnSpeakerTypeChange(i.endpoint_info, endpoint, formFactor);
                                        }
                                    }
                                }
                                // Stops at the first usable match, whether or not a mode was
                                // applied.
                                break;
                            }
                        }
                    } // end of audio_notify_list iteration
                } // end of audio_notify_list iteration

                // Not found;  update the existing and add a new one to the list
                if (!found)
                {
                    // A fresh system object is enumerated here instead of apo_system; a null
                    // enumerator or no endpoint for device_id ends the worker without tracking
                    // anything.
                    var app_system = new SRSAPOSystem();
                    app_system.InitializeSystem("");
                    NORRELIXEndpointEnumerator ee = app_system.EnumerateNORRELIXEndpoints();
                    if (ee != null)
                    {
                        SRSCOMEndpointInfo ei = ee.GetEndpointFromDevice(device_id);
                        if (ei != null)
                        {
                            using (var audioSupport = new AudioSupport())
                            {
                                if (!audioSupport.IsDefaultEndpoint(device_id))
                                {
                                    var formFactor = audioSupport.GetEndpointFormFactorFromApoEpRegPath(ei.RegistryPath);
                                    // apoEpGuid becomes both the new listener's path and the
                                    // reg_path argument, where the found branch passes the braced
                                    // tail instead.
                                    string apoEpGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(ei.RegistryPath);
                                    if (formFactor != FormFactor.Unknown)
                                    {
                                        ChangeOpModeOnSpeakerTypeChange(ei, apoEpGuid, formFactor);
                                    }
                                    // Built as a whole and added under the lock last; if
                                    // SetupConfigFiles throws, the catch skips the Add and the
                                    // endpoint is not tracked.
                                    var tmp_item = new EndpointInfo();
                                    tmp_item.audio_notify = new AudioNotify(this, apoEpGuid, true, true);
                                    tmp_item.audio_notify.SetupConfigFiles();
                                    tmp_item.endpoint_info = ei;
                                    tmp_item.apo_reg_path = ei.RegistryPath;
                                    lock (Registry.LocalMachine) audio_notify_list.Add(tmp_item);
                                }
                            }
                        }
                    }
                }
            } catch(Exception /*ignore silently*/){}
        }
        
        /// <summary>
        /// Same APO filter and list check as DeviceStateChanged, with no state, unplug or default
        /// checks: every APO endpoint starts the worker, after a 400 ms wait when it is not
        /// tracked.
        /// </summary>
        public void DefaultDeviceChanged(string device_id)
        {
            string endpoint = device_id.Substring(device_id.LastIndexOf('{'));
            bool found = false;
            using (var audioSupport = new AudioSupport())
            {
                // Only respond to devices that have an APO installed on them
                if (!audioSupport.IsAPOInstalledonMMDevice(endpoint))
                {
                    return;
                }
                if (audio_notify_list.Count>0)
                {
                    foreach (var i in audio_notify_list)
                    {
                        if (i.audio_notify.RegistryPath.Equals(endpoint))
                        {
                            if (i.endpoint_info != null)
                            {
                                found = true;
                                break;
                            }
                        }
                    } // end of audio_notify_list iteration
                } // end of audio_notify_list iteration

                if (!found)
                {
                    Thread.Sleep(400);
                }
                // Started inside the using, but the worker creates its own AudioSupport, so
                // disposing this one does not affect it.
                new DispatchDefaultDeviceChangedDelegate(ChangeDefaultDeviceDefaultDeviceChanged).BeginInvoke(device_id, found,null,null);
            } //using (var audioSupport = new AudioSupport())
        }

        /// <summary>
        /// Worker for DefaultDeviceChanged. It has the same shape as RalmedexApoDeviceStateChanged,
        /// but the mode is switched and the entry added even though the device is now the default
        /// endpoint.
        /// </summary>
        public void ChangeDefaultDeviceDefaultDeviceChanged(string device_id, bool found)
        {
            string endpoint = device_id.Substring(device_id.LastIndexOf('{'));
            try
            {
                // Found;  search the pre-existing list
                if (audio_notify_list.Count>0&& found)
                {
                    // The lock is held across the mode change, so other workers taking the same
                    // lock wait until it completes.
                    lock (Registry.LocalMachine)
                    foreach (var i in audio_notify_list)
                    {
                        if (i.audio_notify.RegistryPath.Equals(endpoint))
                        {
                            if (i.endpoint_info != null)
                            {
                                using (var audioSupport = new AudioSupport())
                                {
                                    var formFactor = audioSupport.GetEndpointFormFactorFromApoEpRegPath(i.apo_reg_path);
                                    if (formFactor != FormFactor.Unknown)
                                    {
                                        ChangeOpModeOnSpeakerTypeChange(i.endpoint_info, endpoint, formFactor);
                                    }
                                }
                                break;
                            }
                        }
                    } // end of audio_notify_list iteration
                } // end of audio_notify_list iteration

                // Not found;  update the existing and add a new one to the list
                if (!found)
                {
                    var app_system = new SRSAPOSystem();
                    app_system.InitializeSystem("");
                    NORRELIXEndpointEnumerator ee = app_system.EnumerateNORRELIXEndpoints();
                    if (ee != null)
                    {
                        SRSCOMEndpointInfo ei = ee.GetEndpointFromDevice(device_id);
                        if (ei != null)
                        {
                            using (var audioSupport = new AudioSupport())
                            {
                                var formFactor = audioSupport.GetEndpointFormFactorFromApoEpRegPath(ei.RegistryPath);
                                string apoEpGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(ei.RegistryPath);
                                if (formFactor != FormFactor.Unknown)
                                {
                                    ChangeOpModeOnSpeakerTypeChange(ei, apoEpGuid, formFactor);
                                }
                                // Unlike DeviceAddedDelegate, adding an entry here leaves the
                                // fallback listener running.
                                var tmp_item = new EndpointInfo();
                                tmp_item.audio_notify = new AudioNotify(this, apoEpGuid, true, true);
                                tmp_item.audio_notify.SetupConfigFiles();
                                tmp_item.endpoint_info = ei;
                                tmp_item.apo_reg_path = ei.RegistryPath;
                                lock (Registry.LocalMachine) audio_notify_list.Add(tmp_item);
                            }
                        }
                    }
                }
            }
            catch (Exception /*ignore silently*/) { }
        }
        
        /// <summary>
        /// Same APO filter and list check as DefaultDeviceChanged; here the worker starts after the
        /// using block closes, following a 400 ms wait for an untracked endpoint.
        /// </summary>
        public void DeviceAdded(string device_id)
        {
            string endpoint = device_id.Substring(device_id.LastIndexOf('{'));
            bool found = false;
            using (var audioSupport = new AudioSupport())
            {
                // Only respond to devices that have an APO installed on them
                if (!audioSupport.IsAPOInstalledonMMDevice(endpoint))
                {
                    return;
                }

                if (audio_notify_list.Count>0)
                {
                    foreach (var i in audio_notify_list)
                    {
                        if (i.audio_notify.RegistryPath.Equals(endpoint))
                        {
                            if (i.endpoint_info != null)
                            {
                                // Found the listing.
                                found = true;
                                break;
                            }
                        }
                    } // end of audio_notify_list iteration
                } // end of audio_notify_list iteration
                
                if (!found)
                {
                    Thread.Sleep(400);
                }
            }//using (AudioSupport audioSupport = new AudioSupport())
            // New thread for making this more responsive.
            new DispatchDeviceAdded(DeviceAddedDelegate).BeginInvoke(device_id, found,null,null);
        }

        /// <summary>
        /// Worker for DeviceAdded: reapplies the mode to a tracked entry or enumerates and adds the
        /// endpoint, with no default-endpoint check; it is the one worker that retires the fallback
        /// listener.
        /// </summary>
        public void DeviceAddedDelegate(string device_id, bool found)
        {
            string endpoint = device_id.Substring(device_id.LastIndexOf('{'));
            try
            {
                // Found;  search the pre-existing list
                if (audio_notify_list.Count>0 & found)
                {
                    lock (Registry.LocalMachine)
                    foreach (var i in audio_notify_list)
                    {
                        if (i.audio_notify.RegistryPath.Equals(endpoint))
                        {
                            if (i.endpoint_info != null)
                            {
                                using (var audioSupport = new AudioSupport())
                                {
                                    var formFactor = audioSupport.GetEndpointFormFactorFromApoEpRegPath(i.apo_reg_path);
                                    if (formFactor != FormFactor.Unknown)
                                    {
                                        ChangeOpModeOnSpeakerTypeChange(i.endpoint_info, endpoint, formFactor);
                                    }
                                }
                                break;
                            }
                        }
                    } // end of audio_notify_list iteration
                } // end of audio_notify_list iteration

                // Not found;  update the existing and add a new one to the list
                if (!found)
                {
                    var app_system = new SRSAPOSystem();
                    app_system.InitializeSystem("");
                    NORRELIXEndpointEnumerator ee = app_system.EnumerateNORRELIXEndpoints();
                    if (ee != null)
                    {
                        SRSCOMEndpointInfo ei = ee.GetEndpointFromDevice(device_id);
                        if (ei != null)
                        {
                            using (var audioSupport = new AudioSupport())
                            {
                                var formFactor = audioSupport.GetEndpointFormFactorFromApoEpRegPath(ei.RegistryPath);
                                string apoEpGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(ei.RegistryPath);
                                if (formFactor != FormFactor.Unknown)
                                {
                                    ChangeOpModeOnSpeakerTypeChange(ei, apoEpGuid, formFactor);
                                }
                                var tmp_item = new EndpointInfo();
                                tmp_item.audio_notify = new AudioNotify(this, apoEpGuid, true, true);
                                tmp_item.audio_notify.SetupConfigFiles();
                                tmp_item.endpoint_info = ei;
                                tmp_item.apo_reg_path = ei.RegistryPath;
                                lock (Registry.LocalMachine) audio_notify_list.Add(tmp_item);
                                
                                //from OnStart logic to catch potentially missed devices
                                if (audio_notify_temp != null)
                                {
                                    audio_notify_temp.Dispose();
                                    audio_notify_temp = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception /*ignore silently*/) { }
        }

        public void OnSpeakerConfigurationChanged(bool IsStereo, string device_id)
        {
        }

        #endregion


        #region Helper methods

        /// <summary>
        /// Writable creates the key under HKLM if missing and opens it for writing; read-only
        /// returns null when the key does not exist, which ChangeOpModeOnSpeakerTypeChange checks
        /// for. Callers dispose the returned key.
        /// </summary>
        public RegistryKey GetAppRegKey(bool writable)
        {
            string app_reg = @"Software\NORRELIX Labs\APO\APO GUI";
            if (writable == true)
                return Registry.LocalMachine.CreateSubKey(app_reg);
            else
                return Registry.LocalMachine.OpenSubKey(app_reg);
        }

        /// <summary>
        /// Saves the current mode name under a type value picked by substring, tested in the order
        /// Internal Stereo, External Stereo, Headphone; e.g.
        /// "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo" is stored under Internal. A name
        /// matching none, or no mode at all, stores nothing.
        /// </summary>
        private void StoreCurrentOpModeInRegistry(SRSCOMEndpointInfo ei)
        {
            using (RegistryKey app_reg_key = GetAppRegKey(true))
            {
                var op_mode = ei.OpMode;
                if (op_mode == null)
                {
                    return;
                }
                string op_name = op_mode.Name;
                string op_type = null;
                if (op_name.Contains("Internal Stereo")) op_type = kRegInternal;
                else if (op_name.Contains("External Stereo")) op_type = kRegExternal;
                else if (op_name.Contains("Headphone")) op_type = kRegHeadphones;

                if (op_type != null)
                {
                    app_reg_key.SetValue(op_type, op_name);
                }
            }
        }

        /// <summary>
        /// True when the config's Product Name belongs to the family for sTechName, or when one of
        /// the tech's modes also contains speakerType, e.g. SS3D with "UAPO3-Internal Stereo"
        /// matches "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo". A product-name match ignores
        /// speakerType. Exceptions are swallowed and return what was decided before the throw, so
        /// an exception while reading Product Name gives false.
        /// </summary>
        public bool IsTechInstalledOnEndPoint(SRSCOMEndpointInfo Endpoint, string sTechName, string speakerType)
        {
            // Never reassigned, so each bRet |= bRetTemp simply sets the result to true.
            bool bRetTemp = true;
            bool bRet = false;
            
            try
            {
                string productName;
                productName = Endpoint.config_enum["Product Name"].Value;
                if (sTechName.Equals("HPX"))
                {
                    if (productName.Contains("RALMEDEX Audio") || productName.Contains("RALMEDEX Headphone-X"))
                    {
                        bRet |= bRetTemp;
                    }
                }

                if (sTechName.Equals("SS3D"))
                {
                    if (productName.Contains("RALMEDEX Audio") || productName.Contains("RALMEDEX Studio Sound"))
                    {
                        bRet |= bRetTemp;
                    }
                }

                // The mode scan runs even after a product-name match, and breaks at the first mode
                // that belongs to the tech and names the speaker type.
                SRSAPOOpModeEnumerator modes = Endpoint.GetOpModeEnumerator();
                for (NORRELIXOperatingMode mode = modes.Next(); mode != null; mode = modes.Next())
                {
                    string mode_name = mode.Name;
                    if (sTechName.Equals("SS3D"))
                    {
                        if ((mode_name.Contains("UAPO3-Baseline")) ||
                            (mode_name.Contains("UAPO3-Surround")) ||
                            (mode_name.Contains("UAPO3-3D")) )
                        {
                            if (mode_name.Contains(speakerType))
                            {
                                bRet |= bRetTemp;
                                break;
                            }
                        }
                    }

                    if (sTechName.Equals("HPX"))
                    {
                        if (mode_name.Contains("UAPO3-Entertainment") ||
                            mode_name.Contains("UAPO3-Game") ||
                            mode_name.Contains("UAPO3-Sports"))
                        {
                            if (mode_name.Contains(speakerType))
                            {
                                bRet |= bRetTemp;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception /* ignore silently*/){ }
            return bRet;
        }

		/// <summary>
		/// Returns the config value for prop_name, or default_mode when the lookup throws
		/// ArgumentException; callers treat an empty result as missing and try a second key. Other
		/// exceptions reach the caller.
		/// </summary>
		private string GetDefaultFromConfigFile(SRSAPOConfigEnumerator ce, string prop_name, string default_mode)
        {
            try
            {
                default_mode = ce[prop_name].Value;
            }
            catch (System.ArgumentException) {/* ignore entirely*/ }
            return default_mode;
        }

        /// <summary>
        /// Chooses a mode name for the form factor and sets it on the endpoint. A name saved in the
        /// app key wins; otherwise a default of the form
        /// "ApoOpMode:&lt;effect&gt;/UAPO3-&lt;speaker&gt;" is built from config values and the
        /// techs the endpoint carries. The mode is set only when an enumerated mode has exactly
        /// that name, then saved via StoreCurrentOpModeInRegistry. An inactive endpoint, an Unknown
        /// form factor or an unmatched name leaves it unchanged.
        /// </summary>
        public void ChangeOpModeOnSpeakerTypeChange(SRSCOMEndpointInfo ei, string reg_path, FormFactor new_form_factor)
        {
            if (ei == null) return;
            // Ignore everything if this MM Device isn't active
            using (var audioSupport = new AudioSupport())
            {

                // find the MMDeviceID for the current APO and query the status.
                string apoMMDeviceID = audioSupport.GetMMDevieIDFromApoEndpoint(ei.RegistryPath);
                // When no device id is found, the status check is skipped and the mode is still
                // chosen.
                if (apoMMDeviceID != null)
                {
                    if (audioSupport.GetDeviceStatus(apoMMDeviceID) != EndpointDeviceState.DUStateActive)
                    {
                        return;
                    }
                }
            }

            using (RegistryKey appRegKey = GetAppRegKey(false))
            {
                string desired_mode_name = "";
                string preferred_mode = null;

				SRSAPOConfigEnumerator config_params = ei.config_enum;

                bool powerStateOn = true;
                string endpoint_mode = "";

                // The value named by the endpoint's full registry path holds a mode; integer 0,
                // returned when the value or the key is missing, leaves endpoint_mode empty.
                object oEndpointMode = (appRegKey != null) ? appRegKey.GetValue(ei.RegistryPath, 0 /*default if missing*/) : 0;
                if(!oEndpointMode.Equals( 0 ))
                {
                    endpoint_mode = oEndpointMode.ToString();
                }

                // Basic, which selects the headphone mode below, is treated as Internal when the
                // saved mode is external stereo, e.g. a value ending "/UAPO3-External Stereo"
                // turns Basic into Internal.
                if( (new_form_factor == FormFactor.Basic) && endpoint_mode.Contains("UAPO3-External Stereo")  )
                {
                    new_form_factor = FormFactor.Internal;
                }

                switch (new_form_factor)
                {
                    case FormFactor.Internal:
                        // desired_mode_name gates the final step when non-empty and supplies the
                        // speaker part of a built default; the name actually matched is
                        // preferred_mode.
                        desired_mode_name = "Internal Stereo";
                        if (appRegKey != null)
                        {
                            // Saved modes win over config defaults, and a non-string value makes
                            // the cast throw out of this method. With no app key, preferred_mode
                            // stays null and the default is built below.
                            preferred_mode = (string)appRegKey.GetValue(kRegInternal);
                        }
                        if (preferred_mode == null)
                        {
                            // Default order here is SS3D internal, then HPX external, then SS3D
                            // external, the last two switching the speaker part to External
                            // Stereo; if none applies, preferred_mode stays null, which matches no
                            // mode below.
                            if (IsTechInstalledOnEndPoint(ei, "SS3D", "UAPO3-Internal Stereo"))
                            {
                                string default_surround;
                                //make sure the the preferred mode is actually there
                                default_surround = GetDefaultFromConfigFile(config_params, "Default Internal", "UAPO3-Surround");

                                // With no Default Internal entry this builds
                                // "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo".
                                preferred_mode = "ApoOpMode:" + default_surround + "/UAPO3-" + desired_mode_name;
                            }
                            else if (IsTechInstalledOnEndPoint(ei, "HPX", "UAPO3-External Stereo"))    //ENTERTAINMENT MODE
                            {
                                desired_mode_name = "External Stereo";
                                
                                //make sure the the preferred mode is actually there
                                //First  check if it's available in config.
                                string default_external = "";
                                // An empty or missing Default External falls back to Default
                                // External2 and only then to UAPO3-Entertainment; a Default
                                // External2 set to empty leaves the effect part empty.
                                default_external = GetDefaultFromConfigFile(config_params, "Default External", default_external);

                                //if it id didn't exist , check createprofile
                                if( default_external == "")
                                {
                                    default_external = GetDefaultFromConfigFile(config_params, "Default External2", "UAPO3-Entertainment");
                                }

                                preferred_mode = "ApoOpMode:" + default_external + "/UAPO3-" + desired_mode_name;
                            }
                            else if (IsTechInstalledOnEndPoint(ei, "SS3D", "UAPO3-External Stereo"))
                            {
                                desired_mode_name = "External Stereo";
                                //make sure the the preferred mode is actually there

                                //First  check if it's available in config.
                                string default_external = "";
                                default_external = GetDefaultFromConfigFile(config_params, "Default External", default_external);

                                //if it id didn't exist , check createprofile
                                if( default_external == "")
                                {
                                    // Same lookup chain as the HPX branch, ending in
                                    // UAPO3-Surround.
                                    default_external = GetDefaultFromConfigFile(config_params, "Default External2", "UAPO3-Surround");
                                }

                                preferred_mode = "ApoOpMode:" + default_external + "/UAPO3-" + desired_mode_name;
                            }
                        }
                        break;
                    case FormFactor.Basic:
                        desired_mode_name = "Headphone";
                        if (appRegKey != null)
                        {
                            preferred_mode = (string)appRegKey.GetValue(kRegHeadphones);

                            // Missing or negative leaves power on; 0 sets APOEnable to 0 on the
                            // chosen mode and any positive number sets it to 1. Other form factors
                            // keep powerStateOn true. A non-int value makes the unbox throw.
                            object makePower = appRegKey.GetValue( "SS3DHeadphonePowerStatus", -1);

                            if( (makePower!=null) && ( ((int)makePower)>=0) )
                            {
                                powerStateOn = (((int)makePower) > 0) ? true : false;
                            }
                        }
                        if (preferred_mode == null)
                        {

                            if (IsTechInstalledOnEndPoint(ei, "HPX", "UAPO3-Headphone"))
                            {
                                string default_hp = "";

                                //make sure the the preferred mode is actually there
                                //First  check if it's available in config.
                                default_hp = GetDefaultFromConfigFile(config_params, "Default Headphone", default_hp);

                                //if it id didn't exist , check createprofile
                                if( default_hp == "")
                                {
                                    // The headphone fallback key is Default External1, where the
                                    // external branches use Default External2.
                                    default_hp = GetDefaultFromConfigFile(config_params, "Default External1", "UAPO3-Entertainment");
                                }

                                preferred_mode = "ApoOpMode:" + default_hp + "/UAPO3-" + desired_mode_name;
                            }
                            else if (IsTechInstalledOnEndPoint(ei, "SS3D", "UAPO3-Headphone"))
                            {
                                string default_hp = "";

                                //Make sure preferred mode is actually there
                                default_hp = GetDefaultFromConfigFile(config_params, "Default Headphone", default_hp);

                                if (default_hp == "")
                                {
                                    default_hp = GetDefaultFromConfigFile(config_params, "Default External1", "UAPO3-Surround");
                                }

                                preferred_mode = "ApoOpMode:" + default_hp + "/UAPO3-" + desired_mode_name;
                            }
                        }
                        break;

                    case FormFactor.External:
                        // For External the SS3D default is tried before HPX, the reverse of the
                        // Internal case's order for external stereo.
                        desired_mode_name = "External Stereo";
                        if (appRegKey != null)
                        {
                            preferred_mode = (string)appRegKey.GetValue(kRegExternal);
                        }
                        if (preferred_mode == null)
                        {
                            if (IsTechInstalledOnEndPoint(ei, "SS3D", "UAPO3-External Stereo"))
                            {
                                //make sure the the preferred mode is actually there
                                //First  check if it's available in config.
                                string default_external = "";
                                default_external = GetDefaultFromConfigFile(config_params, "Default External", default_external);

                                //if it id didn't exist , check createprofile
                                if( default_external == "")
                                {
                                    default_external = GetDefaultFromConfigFile(config_params, "Default External2", "UAPO3-Surround");
                                }
                                preferred_mode = "ApoOpMode:" + default_external + "/UAPO3-" + desired_mode_name;
                            }
                            else if (IsTechInstalledOnEndPoint(ei, "HPX", "UAPO3-External Stereo"))
                            {
                                //make sure the the preferred mode is actually there
                                //First  check if it's available in config.
                                string default_external = "";
                                default_external = GetDefaultFromConfigFile(config_params, "Default External", default_external);

                                //if it id didn't exist , check createprofile
                                if( default_external == "")
                                {
                                    default_external = GetDefaultFromConfigFile(config_params, "Default External2", "UAPO3-Entertainment" );
                                }
                                preferred_mode = "ApoOpMode:" + default_external + "/UAPO3-" + desired_mode_name;
                            }
                        }
                        break;
                }

                // Unknown, or any form factor without a case, leaves this empty, so nothing is
                // applied.
                if (desired_mode_name != "")
                {
                    // If we did not find an existing preferred mode in the settings, set the desired mode (if it is available).
                    string set_mode_name = preferred_mode;
                    if (ei != null)
                    {
						SRSAPOOpModeEnumerator op_mode_enum = ei.GetOpModeEnumerator();
                        NORRELIXOperatingMode cur_op_mode;
                        while ((cur_op_mode = op_mode_enum.Next()) != null)
                        {
                            // Exact, case-sensitive match on the whole name; if no enumerated mode
                            // carries it, the endpoint keeps its current mode and nothing is
                            // saved.
                            if (cur_op_mode.Name.Equals(set_mode_name))
                            {
                                
                                if ( powerStateOn == true )
                                {
                                    // APOEnable is set on the mode object before it is assigned,
                                    // so the enable state goes in with the switch.
                                    cur_op_mode.APOEnable = 1;
                                }else{
                                    cur_op_mode.APOEnable = 0;
                                }

                                ei.OpMode = cur_op_mode;
                                // Saving after the assignment stores the type value from ei.OpMode
                                // as set just above.
                                StoreCurrentOpModeInRegistry(ei);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the new form factor to the first entry, among those whose listener path equals
        /// reg_path, that yields an endpoint. For External it returns early if the device is
        /// unplugged. An entry without endpoint_info is resolved by enumerating every endpoint and
        /// comparing full registry paths; if none matches, the loop moves on to later entries.
        /// </summary>
        public void SpeakerTypeChangedInRegistry(string reg_path, FormFactor new_form_factor)
        {
            if (audio_notify_list.Count > 0)
            {
                foreach (EndpointInfo eI in audio_notify_list)
                {
                    if (eI.audio_notify.RegistryPath == reg_path)
                    {
                        if (new_form_factor == FormFactor.External)
                        {
                            // Ignore everything if this MM Device is unplugged
                            using (var audioSupport = new AudioSupport())
                            {
                                string mmDeviceID = audioSupport.GetMMDevieIDFromApoEndpoint(eI.apo_reg_path);
                                if (audioSupport.GetDeviceStatus(mmDeviceID) == EndpointDeviceState.DUUnplugged)
                                {
                                    return;
                                }
                            }
                        }

                        if (eI.endpoint_info != null)
                        {
                            ChangeOpModeOnSpeakerTypeChange(eI.endpoint_info, reg_path, new_form_factor);
                            break;
                        }
                        else
                        {
                            eI.audio_notify.GetMMDevieIDFromApoEndpoint(eI.apo_reg_path);

                            try
                            {
                                SRSAPOSystem app_system = new SRSAPOSystem();
                                app_system.InitializeSystem("");
                                NORRELIXEndpointEnumerator ee = app_system.EnumerateNORRELIXEndpoints();
                                if (ee != null)
                                {
                                    // The endpoint found is used for this call only and is not
                                    // stored in the entry, so the next call enumerates again.
                                    SRSCOMEndpointInfo ei = ee.Next();
                                    while (ei != null)
                                    {
                                        if (ei != null)
                                        {
                                            if (ei.RegistryPath == eI.apo_reg_path)
                                            {
                                                ChangeOpModeOnSpeakerTypeChange(ei, eI.audio_notify.RegistryPath, new_form_factor);
                                                return;
                                            }
                                        }
                                        ei = ee.Next();
                                    }
                                }
                            }   	
                            catch (Exception /*ignore silenty*/)
                            {
                            }
                        } // else
                    }
                } // end of audio_notify_list iteration
            }
        }

        /// <summary>
        /// Adds one entry per endpoint the enumerator returns, each with a listener keyed by the
        /// GUID derived from its registry path and with its config files set up. Any exception
        /// stops the walk, keeps the entries already added and returns false; OnStart does not look
        /// at the result.
        /// </summary>
        public bool InitEndpoints()
        {
            bool retCall = true;
            try
            {
                apo_system = new SRSAPOSystem();
                apo_system.InitializeSystem("");
                NORRELIXEndpointEnumerator ee = apo_system.EnumerateNORRELIXEndpoints();
                if (ee != null)
                {
                    SRSCOMEndpointInfo ei = ee.Next();
                    while (ei != null)
                    {
                        EndpointInfo info;
                        info = new EndpointInfo();
                        string apoEpGuid;
                        using (var audioSupport = new AudioSupport()) apoEpGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(ei.RegistryPath);
                        info.audio_notify = new AudioNotify(this, apoEpGuid, true, true);
                        info.audio_notify.SetupConfigFiles();
                        info.endpoint_info = ei;
                        info.apo_reg_path = ei.RegistryPath;
                        audio_notify_list.Add(info);
                        ei = ee.Next();
                    }
                }
            }
            catch (System.Exception /*fails silently*/)
            {
                retCall = false;
            }
            return retCall;
        }

        #endregion


        #region ServiceBase eventhandlers
        protected override void OnStart(string[] args)
        {
            InitEndpoints();

            using (var audioSupport = new AudioSupport())
            {
                // The count and the path list come from separate lookups; both must show APO
                // endpoints before the list is used.
                int apoEndpoints = audioSupport.GetNumberofEndpointsRALMEDEXApoInstalled();
                //We need to use a working method for obtaining Endpoint states and doing lookup
                string list = audioSupport.GetAllRALMEDEXApoEndpointsApoRegPaths(); //returns a semicolon delimited list of RALMEDEX endpoints

                // The list is split only when it contains ';', so a single path with no separator
                // is ignored; e.g. "A;B;" gives A, B and an empty part, which the filter below
                // drops.
                if (apoEndpoints > 0 && list.Contains(';'))
                {
                    string[] array = list.Split(';');
                    for (int i = 0; i < array.Length; i++)
                    {
                        // Keeps only parts that hold '{' or "Software", as a registry path or GUID
                        // would.
                        if (array[i].Contains("{") || array[i].Contains("Software"))
                        {
                            bool found = false;

                            if (audio_notify_list.Count > 0)
                            {
                                for (int j = 0; j < audio_notify_list.Count; ++j)
                                {
                                    // Compares full registry paths, the form InitEndpoints stored
                                    // from each endpoint.
                                    if (audio_notify_list[j].apo_reg_path == array[i])
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if ((!found) || (audio_notify_list.Count == 0))
                            {
                                // Declared without new, so all three fields are assigned before
                                // the Add; these entries get no endpoint and no SetupConfigFiles
                                // call.
                                EndpointInfo info;
                                info.endpoint_info = null;
                                string apoEpGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(array[i]);
                                info.audio_notify = new AudioNotify(this, apoEpGuid, true, true);
                                info.apo_reg_path = array[i];
                                audio_notify_list.Add(info);
                            }
                        }
                    }
                }
            } //using (var audioSupport = new AudioSupport())

            if (audio_notify_list.Count > 0)
            {
                foreach (EndpointInfo eI in audio_notify_list)
                {
                    // New logic ensures this got a value when the device exists, but not insantiated in APO
                    string regPath = eI.endpoint_info == null ? eI.apo_reg_path : eI.endpoint_info.RegistryPath;
                    // The listener resolves the form factor; Unknown skips the entry.
                    FormFactor formFactor = eI.audio_notify.GetEndpointFormFactorFromApoEpRegPath(regPath);
                    if (formFactor != FormFactor.Unknown)
                    {
                        // Only External endpoints are checked for unplug here, and
                        // SpeakerTypeChangedInRegistry repeats that check.
                        if (formFactor == FormFactor.External)
                        {
                            using (var audioSupport = new AudioSupport())
                            {
                                string mmDeviceID = audioSupport.GetMMDevieIDFromApoEndpoint(regPath);
                                if (audioSupport.GetDeviceStatus(mmDeviceID) != EndpointDeviceState.DUUnplugged)
                                {
                                    // Passes the listener path, which SpeakerTypeChangedInRegistry
                                    // compares with each listener's RegistryPath.
                                    this.SpeakerTypeChangedInRegistry(eI.audio_notify.RegistryPath, formFactor);
                                }
                            }
                        }
                        else
                        {
                            this.SpeakerTypeChangedInRegistry(eI.audio_notify.RegistryPath, formFactor);
                        }
                    }
                }
            }
            else if (audio_notify_temp == null)
            {
                //setup something for listening to HPX devices since no suitable control was in place
                audio_notify_temp = new AudioNotify(this, "", true, false);
            }
        }
        
        /// <summary>
        /// Disposes each endpoint listener and clears the list, then disposes the fallback if one
        /// exists.
        /// </summary>
        protected override void OnStop()
        {
            // Disconnect all our AudioNotifyCallbacks
            foreach (EndpointInfo eI in audio_notify_list)
            {
                eI.audio_notify.Dispose();
            }
            audio_notify_list.Clear();

            if (audio_notify_temp != null)
            {
                audio_notify_temp.Dispose();
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        
        /// <summary>
        /// Service control manager names are not case-sensitive, so this matches the installer's
        /// "cynora".
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "CynoRa";
        }
        #endregion ServiceBase eventhandlers
        #endregion
    }
}
