/*
 * Drives an audio processing object (APO) on one chosen playback endpoint and mirrors its settings
 * for a GUI. apoInit creates the processing system and asks apoGetEndpoint to pick an endpoint for
 * the requested endpoint type and installed tech. It then reads mode defaults from the endpoint
 * configuration, settles the speaker type in InitApoModeforEndpoint and registers for device
 * notifications. After that, apoCommand routes numbered get and put commands to Get and Set, which
 * move values between the long array apoParams and named controls of apoCurrentOperatingMode. Mode
 * choices, last modes, headphone power and factory levels are stored as values under one
 * application registry key, named by speaker string and endpoint registry path. apoInit must
 * succeed before any other call, because apoParams, apoEndpoint and the current mode are all null
 * until then.
 */
using System;
using Microsoft.Win32;
using System.Collections;
using System.Diagnostics;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using MelveVel;
using DeviceSupport;

namespace FenvaZa
{
    public partial class RalmedexApoCtrl
    {
        #region Types
        delegate void DispatchDefaultDeviceChangedDelegate(string device_id);
        delegate void DispatchSpeakerChangeDelegate(int speaker_change);

        /// <summary>
        /// Set in apoInit from the endpoint's "Product Name" configuration property; one product
        /// name string, besides the OS version, clears bWin81.
        /// </summary>
        public string ProductName { get; private set; }
        /// <summary>
        /// Created and initialized either by apoInit or lazily by getEndpointNum. apoGetEndpoint
        /// enumerates endpoints from it, so it must be non-null before that call. A failed
        /// InitializeSystem in getEndpointNum resets it to null, so a later call tries again.
        /// </summary>
        private SRSAPOSystem apoSystem = null;
        /// <summary>
        /// Long-lived helper used only by IsHeadsetConnected for its vendor ID checks; the other
        /// methods create their own AudioSupport inside using blocks and dispose it at once.
        /// </summary>
        private AudioSupport audioSupport = new AudioSupport();

        /// <summary>
        /// Stored by the constructor and handed to the AudioNotify that apoInit creates at its end,
        /// so device changes on the chosen endpoint reach this callback.
        /// </summary>
        public NotificationCallback mDeviceNotifyCallback;
        /// <summary>
        /// Previous-mode snapshots filled by SavePreviousOperationModes. apoPrevOperatingMode
        /// always takes the current mode, while the speaker and headphone variants only take modes
        /// that are not the off mode for their side.
        /// </summary>
        private MelveVel.SRSOperatingMode apoPrevOperatingMode = null;
        private MelveVel.SRSOperatingMode apoPrevHeadphoneOperatingMode = null;
        private MelveVel.SRSOperatingMode apoPrevSpeakerOperatingMode = null;
        /// <summary>
        /// The mode every control read and write goes through: Get, GetUTSControl, GetStrUTSControl
        /// and SetUTSControl all act on this object. It is null until apoInit copies
        /// apoEndpoint.OpMode, and ToggleApoOnOff replaces it with the mode it enables or disables.
        /// </summary>
        private MelveVel.SRSOperatingMode apoCurrentOperatingMode = null;
        /// <summary>
        /// The twelve per-mode references are filled by SetOperatingModeReferences through exact
        /// name matches for the current speaker type. A reference keeps its earlier value when no
        /// mode of that name exists on the endpoint.
        /// </summary>
        private MelveVel.SRSOperatingMode apoBaselineOperatingMode = null;
        private MelveVel.SRSOperatingMode apo3DOperatingMode = null;
        private MelveVel.SRSOperatingMode apoSurroundOperatingMode = null;
        private MelveVel.SRSOperatingMode apoStereoWideOperatingMode = null;
        private MelveVel.SRSOperatingMode apoStereoFrontOperatingMode = null;
        private MelveVel.SRSOperatingMode apoStereoTraditionalOperatingMode = null;
        private MelveVel.SRSOperatingMode apoEntertainmentOperatingMode = null;
        private MelveVel.SRSOperatingMode apoMusicOperatingMode = null;
        private MelveVel.SRSOperatingMode apoGamesOperatingMode = null;
        private MelveVel.SRSOperatingMode apoSportsOperatingMode = null;
        private MelveVel.SRSOperatingMode apoCommunicationOperatingMode = null; 
        private MelveVel.SRSOperatingMode apoAutomaticOperatingMode = null;
        /// <summary>
        /// The endpoint chosen by apoGetEndpoint. Many methods read its RegistryPath or enumerate
        /// its modes without a null check, so they rely on a successful apoInit.
        /// </summary>
        public ISRSEndpointInfo apoEndpoint = null;
        public ISRSEndpointInfo apoEndpointHeadphones = null;
        public ISRSEndpointInfo apoEndpointSpeakers = null;
        /// <summary>
        /// Set in apoInit when the endpoint exposes a DSP interface; the module name that interface
        /// reports decides bIntelGui.
        /// </summary>
        private IDTSAPOIntelDSP2 inteldspapo = null;

        /// <summary>
        /// Holds HpeqType entries appended by GetHeadphoneInfoFromApo. The ArrayList is untyped, so
        /// each reader casts its items back to HpeqType, and an item of another type would throw
        /// InvalidCastException.
        /// </summary>
        public ArrayList HeadphoneInfoList { get; set; }
        /// <summary>
        /// True unless apoInit sees the one listed product name or OS version 6.1. Get uses it
        /// together with bIntelGui to choose between prefixed and unprefixed control names for the
        /// volume and GEQ enable controls.
        /// </summary>
        private bool bWin81 {get;set;}

        /// <summary>
        /// Speaker suffix for headphone modes, used by SetOperatingModeReferences,
        /// SpeakerUAPOString and the default mode strings; changing it changes which mode names
        /// those lookups match. SetUTSControlForAllOpModes, SetUTSControlForSameSpeakerType and
        /// Get's out-type check use the literal "UAPO3-Headphone" instead, so they do not follow
        /// this property.
        /// </summary>
        private string headphoneString = "UAPO3-Headphone";
        public string HeadphoneString { 
            get
            {
                return headphoneString;
            }
            set
            {
                headphoneString = value;
            }
        }
        
        /// <summary>
        /// Null until GetDockingStationKey builds it from the endpoint GUID.
        /// IsDockingStationConnected opens this path, and Registry OpenSubKey throws
        /// ArgumentNullException on a null name, so GetDockingStationKey has to run first.
        /// </summary>
        public string sDockingStationKey = null;

        /// <summary>
        /// Created at the end of a successful apoInit with the notification callback, and released
        /// by deInit. IsDefaultEndpoint and apoInit's endpoint search use separate temporary
        /// AudioNotify objects instead.
        /// </summary>
        public AudioNotify audioNotify = null;

        /// <summary>
        /// Passed to apoInit to say which endpoint apoGetEndpoint may accept. Only HEADPHONES,
        /// SPEAKERS, DEFAULT and INTERNALSPEAKER have cases there. For USB, BLUETOOTH or TECH_NUM
        /// no endpoint is accepted, so apoInit returns false.
        /// </summary>
        public enum RalmedexDeviceEndpointType
        {
            RALMEDEX_APO_ENDPOINT_HEADPHONES,
            RALMEDEX_APO_ENDPOINT_SPEAKERS,
            RALMEDEX_APO_ENDPOINT_DEFAULT,
            RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER,
            RALMEDEX_APO_ENDPOINT_USB,
            RALMEDEX_APO_ENDPOINT_BLUETOOTH,
            RALMEDEX_APO_TECH_NUM,
        }

        public enum EndpointChannelConfiguration
        {
            kSTEREO,
            kMulitCh
        }

        private EndpointChannelConfiguration deviceEpChCfg = EndpointChannelConfiguration.kSTEREO;
        public EndpointChannelConfiguration DeviceEpChCfg
        {
            get
            {
                return deviceEpChCfg;
            }
            set
            {
                deviceEpChCfg = value;
            }
        }

        private DeviceSupport.EndpointDeviceState deviceState = DeviceSupport.EndpointDeviceState.DEVICE_STATE_ACTIVE;
        public DeviceSupport.EndpointDeviceState DeviceState
        {
            get
            {
                return deviceState;
            }
            set
            {
                deviceState = value;
            }
        }

        /// <summary>
        /// Compares the configured default for the out type with a bare mode name. Before apoInit
        /// the default properties are still null, and otDockingStation gives "", so in both cases
        /// the result is false.
        /// </summary>
        public bool Is3DDefaultOn(OutType out_type)
        {
            return DefaultOpMode(out_type) == "UAPO3-3D";
        }

        public bool IsSurroundDefaultOn(OutType out_type)
        {
            return DefaultOpMode(out_type) == "UAPO3-Surround";
        }


        /// <summary>
        /// Maps an OutType to its APOOutputType number. otDockingStation and otCount have no case
        /// and keep the kInternal starting value, so they report internal output.
        /// </summary>
        public static int CurrentAPOOutputType(OutType out_type)
        {
            int output_type = (int)APOOutputType.kInternal;
            switch (out_type)
            {
                case OutType.otInternal:
                    output_type = (int)APOOutputType.kInternal;
                    break;
                case OutType.otExternal:
                    output_type = (int)APOOutputType.kExternal;
                    break;
                case OutType.otHeadphone:
                    output_type = (int)APOOutputType.kHeadphone;
                    break;
            }
            return output_type;
        }

        public OutType CurrentOutputType
        {
            get
            {
                OutType current_out_type = OutType.otInternal;

                // Reads the cached slot only. The value is as fresh as the last Get or Set of
                // RALMEDEX_APO_OUT_TYPE, and the read throws NullReferenceException if apoInit has
                // not yet allocated apoParams.
                long current_out_type_num = apoParams[(int)ParamId.RALMEDEX_APO_OUT_TYPE];

                // Numbers outside the kInternal..kExternal range of APOOutputType, and numbers
                // inside it that have no case, fall back to otInternal.
                if (current_out_type_num <= (int)APOOutputType.kExternal && current_out_type_num >= (int)APOOutputType.kInternal)
                {
                    switch (current_out_type_num)
                    {
                        case (int)APOOutputType.kInternal:
                            current_out_type = OutType.otInternal;
                            break;
                        case (int)APOOutputType.kExternal:
                            current_out_type = OutType.otExternal;
                            break;
                        case (int)APOOutputType.kHeadphone:
                            current_out_type = OutType.otHeadphone;
                            break;
                        default:
                            break;
                    }
                }

                return current_out_type;
            }
        }

        /// <summary>
        /// otHeadphone takes DefaultExternal1 and otExternal takes DefaultExternal2, matching the
        /// "Default Headphone"/"Default External1" and "Default External"/"Default External2"
        /// chains read in apoInit. otDockingStation and otCount get "".
        /// </summary>
        public string DefaultOpMode(OutType out_type)
        {
            string default_mode = "";
            switch (out_type)
            {
                case OutType.otInternal:
                    default_mode = DefaultInternal;
                    break;
                case OutType.otExternal:
                    default_mode = DefaultExternal2;
                    break;
                case OutType.otHeadphone:
                    default_mode = DefaultExternal1;
                    break;
                default:
                    break;
            }

            return default_mode;
        }

        public int iDeviceType { get; set; }

        /// <summary>
        /// Mirrors the POWER slot, which Get refreshes on apoGetEnable or apoGetParams; any nonzero
        /// value counts as on.
        /// </summary>
        public bool bPowerOn
        {
            get
            {
                return apoParams[(int)ParamId.RALMEDEX_APO_POWER] != 0;
            }
        }

        /// <summary>
        /// Mirrors the GEQ enable slot; it changes only when Get or Set refreshes that slot, not
        /// when the control changes elsewhere.
        /// </summary>
        public bool GeqOn
        {
            get
            {
                return apoParams[(int)ParamId.RALMEDEX_APO_GEQ_ENABLE] != 0;

            }
        }

        /// <summary>
        /// Out types used by DefaultOpMode, CurrentAPOOutputType and GetOutTypeStrfromNum; only
        /// GetOutTypeStrfromNum gives otDockingStation a string of its own.
        /// </summary>
        public enum OutType
        {
            otInternal,
            otHeadphone,
            otExternal,
            otDockingStation,
            otCount
        };

        public bool bIntelGui { get; set; }

        public bool bAPOEnabled { get; set; }

        public string DefaultInternal { get; private set; }

        public string DefaultExternal1 { get; private set; }

        public string DefaultExternal2 { get; private set; }

        public enum ProductType
        {
            PremiumSound,
            PremiumSound2,
            TruBassPlus,
            PremiumVoicePro2,
            HeadphoneX,
            StudioSound3D,
            RalmedexAudio,
            productCount
        };

        public enum ApoPowerParams
        {
            APO_POWER_OFF,      // power off completely.
            APO_POWER_ON_OUTTYPE_AUTO,      // automatically determine out type.
            APO_POWER_ON_HEADPHONES,    // force headphones out on.
            APO_POWER_ON_SPEAKERS,      // force speakers out on.
        };

        // everyone needs to reference these parameter indices.
        public enum ParamId
        {
            //  ralmedex_apo_power_t
            RALMEDEX_APO_POWER,

            //  ralmedex_apo_effect_t - truvolume param
            RALMEDEX_APO_EFFECT_VOL,

            //  ralmedex_apo_effect_t - bass boost param
            RALMEDEX_APO_EFFECT_BASS_BOOST,

            //  ralmedex_apo_out_type_t
            RALMEDEX_APO_OUT_TYPE,

            //  ralmedex_apo_ctrl_t don't need bass clarity.
            RALMEDEX_APO_BASS,
            RALMEDEX_APO_DEFINITION,
            RALMEDEX_APO_CLARITY,

            //  ralmedex_apo_geq_t
            RALMEDEX_APO_GEQ_0,
            RALMEDEX_APO_GEQ_1,
            RALMEDEX_APO_GEQ_2,
            RALMEDEX_APO_GEQ_3,
            RALMEDEX_APO_GEQ_4,
            RALMEDEX_APO_GEQ_ENABLE,

            //  ralmedex_apo_default_t don't need.
            RALMEDEX_APO_DEFAULT,

            //  product type
            RALMEDEX_APO_PRODUCT,

            // param id for operating mode.
            RALMEDEX_APO_OPERATION_MODE,

            // headphone eq
            RALMEDEX_APO_HPEQ_ID,

            RALMEDEX_APO_HPEQ_ID_ALL_MODES,

            RALMEDEX_APO_HPX_ONOFF_ALL_MODES,

            // stereo mode.
            RALMEDEX_APO_STEREO_MODE_ID,

            // downmix
            RALMEDEX_APO_DOWNMIX,

            // advance levels defaults
            RALMEDEX_APO_ADVLEVEL_DEFUALT,

            /// <summary>
            /// Must stay the last member. apoInit sizes apoParams with it and apoPullValues loops
            /// from 0 up to it, so every ParamId before it has a slot, while a member added after
            /// it would index past the array.
            /// </summary>
            RALMEDEX_APO_COUNT
        };

        /// <summary>
        /// Numbers stored in the OPERATION_MODE slot. GetOpModeNumfromStr and
        /// SetApoModeFromRegistryKey derive them from mode name substrings, and GetOpModeStrfromNum
        /// turns them back into bare names.
        /// </summary>
        public enum OperatingMode
        {
            // add for multiple operating modes in a single out pin.
            _eBasic,

            _eSurround,

            _eThreeDee,

            _eContentModeEntertainment,

            _eContentModeGames,

            _eContentModeSports,

            _eContentModeCommunication,

            _eOff,

            _eHPXOff,

            /// <summary>
            /// Returned by GetOpModeNumfromStr when no known mode name is found, so it also serves
            /// as a no-match marker.
            /// </summary>
            _eCount
        };

        /// <summary>
        /// Commands dispatched by apoCommand: each get refreshes one or all apoParams slots and
        /// each put goes through Set. apoNumCommands has no case and yields false.
        /// </summary>
        public enum ApoCommand
        {
            apoGetParams,
            apoGetEnable,
            apoGetOpMode,
            apoGetBass,
            apoGetClarity,
            apoGetDefinition,
            apoGetTruVolume,
            apoGetBassBoost,
            apoGetGeq1,
            apoGetGeq2,
            apoGetGeq3,
            apoGetGeq4,
            apoGetGeq5,
            apoGetHpEq,
            apoGetHpxOnOff,
            apoGetStereoMode,
            apoGetDownmix,
            apoPutEnable,
            apoPutSpeakerType,
            apoPutTruVolume,
            apoPutBassBoost,
            apoPutGeqEnable,
            apoPutBass,
            apoPutClarity,
            apoPutDefinition,
            apoPutGeq1,
            apoPutGeq2,
            apoPutGeq3,
            apoPutGeq4,
            apoPutGeq5,
            apoPutOperationMode,
            apoPutHpEq,
            apoPutHpEqAllModes,
            apoPutHpxOnOffAllModes,
            apoPutStereoMode,
            apoPutDownmix,
            apoPutDefault,
            apoPutAdvLevelsDefault,
            apoNumCommands
        };

        public enum StereoMode
        {
            RALMEDEX_STEREO_OFF,
            RALMEDEX_STEREO_FRONT,
            RALMEDEX_STEREO_WIDE
        };

        /// <summary>
        /// Getters such as bPowerOn, GeqOn and CurrentOutputType read straight from this array, so
        /// they show the last refreshed values, not live control values.
        /// </summary>
        public long[] apoParams = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Only stores the callback, resets the tech flags and creates an empty headphone list. No
        /// audio objects are created here, so apoInit must follow before any command.
        /// </summary>
        public RalmedexApoCtrl(DeviceSupport.NotificationCallback DeviceNotificationCallback)
        {
            mDeviceNotifyCallback = DeviceNotificationCallback;
            bIsHeadphoneXInstalled = false;
            bIsStudioSoundInstalled = false;

            HeadphoneInfoList = new ArrayList();
        }
        #endregion

        #region Destructors
        /// <summary>
        /// Releases only the notification object; apoSystem and the endpoint and mode references
        /// are kept.
        /// </summary>
        public void deInit()
        {
            if (audioNotify != null)
            {
                audioNotify.Dispose();
                audioNotify = null;
            }
        }
        #endregion

        /// <summary>
        /// Turns the endpoint's registry path into its GUID and asks a temporary AudioNotify, built
        /// without a callback, whether that GUID is the system default. Requires apoEndpoint to be
        /// set.
        /// </summary>
        public bool IsDefaultEndpoint()
        {
            bool isDefaultEP = false;
            using (AudioNotify device_manager = new AudioNotify(null, null, false, false))
            {
                using (AudioSupport support = new AudioSupport())
                {
                    string deviceid = support.GetEndpointGuidFromAPOEndpoint(apoEndpoint.RegistryPath);
                    isDefaultEP = device_manager.IsDefaultEndpoint(deviceid);
                    device_manager.Dispose();
                }
            }
            return isDefaultEP;
        }


        #region Commands
        /// <summary>
        /// Sorts the current mode into the speaker or headphone snapshot by its name. Names with
        /// "Internal" go to the speaker side unless they contain "UAPO3-Off"; names with
        /// "Headphone" go to the headphone side unless they contain "UAPO3-HPX Off". Requires
        /// apoCurrentOperatingMode to be non-null.
        /// </summary>
        private void SavePreviousOperationModes()
        {
            apoPrevOperatingMode = apoCurrentOperatingMode;
            if (apoCurrentOperatingMode.Name.IndexOf("Internal") >= 0)
            {
                if (apoCurrentOperatingMode.Name.IndexOf("UAPO3-Off") < 0)
                    apoPrevSpeakerOperatingMode = apoCurrentOperatingMode;
            }
            else if (apoCurrentOperatingMode.Name.IndexOf("Headphone") >= 0)
            {
                if (apoCurrentOperatingMode.Name.IndexOf("UAPO3-HPX Off") < 0)
                    apoPrevHeadphoneOperatingMode = apoCurrentOperatingMode;
            }
            else
            {
                // Names that are neither internal nor headphone, such as external stereo modes, go
                // to the speaker side when bIsStudioSoundInstalled is set and to the headphone
                // side otherwise. Example: "ApoOpMode:UAPO3-Surround/UAPO3-External Stereo" with
                // the flag set becomes apoPrevSpeakerOperatingMode.
                if (bIsStudioSoundInstalled)
                {
                    if (apoCurrentOperatingMode.Name.IndexOf("UAPO3-Off") < 0)
                        apoPrevSpeakerOperatingMode = apoCurrentOperatingMode;
                }
                else
                {
                    if (apoCurrentOperatingMode.Name.IndexOf("UAPO3-HPX Off") < 0)
                        apoPrevHeadphoneOperatingMode = apoCurrentOperatingMode;
                }
            }
        }
        /// <summary>
        /// Counts endpoints that carry "HPX" content modes for headphones or "SS3D" modes for
        /// internal or external stereo. Any failure to create or initialize the system gives 0. An
        /// endpoint that passes more than one test still counts once, since the tests share one if.
        /// </summary>
        public int getEndpointNum()
        {
            int nEndpoints = 0;
            // Lazy creation lets this be called before apoInit; a system already made by apoInit
            // is reused.
            if (apoSystem == null)
            {
                try
                {
                    apoSystem = new SRSAPOSystem();
                }
                catch (Exception e)
                {
                    return 0;
                }
                try
                {
                    apoSystem.InitializeSystem(null);
                }
                catch (Exception e)
                {
                    apoSystem = null;
                    return 0;
                }
            }
            if (apoSystem == null)
            {
                return 0;
            }
            
            MelveVel.SRSCOMEndpointInfo searchEndpoint = null;
            // A null enumerator counts as no endpoints.
            ISRSEndpointEnumerator list = apoSystem.EnumerateSRSEndpoints();
            if (list == null)
            {
                return 0;
            }
            while ((searchEndpoint = list.Next()) != null)
            {
                if (IsTechInstalledOnEndPoint(searchEndpoint, "HPX", "UAPO3-Headphone") == true
                    || IsTechInstalledOnEndPoint(searchEndpoint, "SS3D", "UAPO3-Internal Stereo") == true
                    || IsTechInstalledOnEndPoint(searchEndpoint, "SS3D", "UAPO3-External Stereo") == true)
                    nEndpoints++;
            }
            return nEndpoints;
        }
        /// <summary>
        /// Returns false at the first failing step: system creation, initialization, endpoint
        /// choice, DSP probing or mode setup. The order matters. apoGetEndpoint sets the tech flags
        /// that pick the defaults, apoParams must exist before the first apoCommand, and the
        /// iDeviceType settled by InitApoModeforEndpoint feeds SetOperatingModeReferences.
        /// </summary>
        public bool apoInit(RalmedexDeviceEndpointType nRalmedexDeviceType)
        {

            // Reset before probing, so a repeated apoInit starts from the Win 8.1 assumption with
            // no DSP GUI; the product name and OS checks below may clear bWin81.
            bIntelGui = false;
            bWin81 = true;

            #region APOSystem
            try
            {
                apoSystem = new SRSAPOSystem();
            }
            catch (Exception)
            {
                return false;
            }

            // init the control
            try
            {
                apoSystem.InitializeSystem(null);
            }
            catch (Exception)
            {
                return false;
            }

            if (apoSystem == null)
            {
                return false;
            }
            #endregion

            bool bGetApoEndpoint = false;
            // Temporary notifier used only to ask which endpoint is the default; an exception from
            // the endpoint search ends apoInit with false.
            using (AudioNotify mAudioNotify = new AudioNotify(null, null, false, false))
            {
                try
                {
                    bGetApoEndpoint = apoGetEndpoint(mAudioNotify, nRalmedexDeviceType);
                }
                catch (Exception)
                {
                    return false;
                }
                mAudioNotify.Dispose();
            }
            if( bGetApoEndpoint == false)
                return false;

            // Marks the chosen endpoint as enabled. The flag stays true until ToggleApoOnOff or a
            // caller changes it.
            bAPOEnabled = true;

            #region Intel DSP
            // bIntelGui becomes true only when the endpoint supports the extended info interface,
            // exposes a DSP interface and that interface reports module name "SS3D"; the endpoint
            // is then switched to its DSP configuration. Failures inside the inner try only clear
            // the flag. Failures outside it, such as a failed cast of apoEndpoint, end apoInit
            // with false.
            try
            {
                if (apoEndpoint != null)
                {
                    SRSCOMEndpointInfo InfoEndpoint = (SRSCOMEndpointInfo)apoEndpoint;

                    ISRSEndpointInfo5 InfoEndpoint5 = InfoEndpoint as ISRSEndpointInfo5;
                    bIntelGui = false;
                    if (InfoEndpoint5 != null)
                    {
                        try 
                        {
                            IDTSAPOIntelDSP mIntelDSP = InfoEndpoint5.GetIntelInterface();
                            if (mIntelDSP != null)
                            {
                                inteldspapo = (IDTSAPOIntelDSP2)mIntelDSP;

                                if (inteldspapo != null)
                                {
                                    //Get the module name from the plugin and compare it with the APO plugin ID
                                    string moduleName;
                                    string dllName;
                                    inteldspapo.GetModuleInfo(out moduleName, out dllName);

                                    if (moduleName.Equals("SS3D"))
                                    {
                                        bIntelGui = true;

                                        InfoEndpoint.SetConfig(SRSAPOEndpointConfig.kSRSAPO_EPCfg_DSP);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            bIntelGui = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            #endregion

            // apoParams must exist before the first apoCommand below. Every Get/Set path indexes
            // this array, and it holds one slot per ParamId up to RALMEDEX_APO_COUNT.
            apoParams = new long[(int)(ParamId.RALMEDEX_APO_COUNT)];

            // This cast and the "Product Name" read below lie outside any try block, so exceptions
            // from them propagate out of apoInit instead of becoming a false return.
            SRSCOMEndpointInfo InfoCOMEndpoint = (SRSCOMEndpointInfo)apoEndpoint;

            SRSAPOConfigEnumerator cfg_enum = apoEndpoint.config_enum;
            SRSAPOConfigProperty cfg_prop = cfg_enum["Product Name"];
            ProductName = cfg_prop.Value;

            // Version 6.1 is Windows 7. That OS, or the listed product name, selects unprefixed
            // control names in Get.
            Version ver = Environment.OSVersion.Version;
            if (ProductName == "RALMEDEX Audio (Win 7/8)" || (ver.Major == 6 && (ver.Minor == 1)))
            {
                bWin81 = false;
            }
            // Each GetDefaultFromConfigFile call returns its literal when the property lookup
            // fails. DefaultExternal1 tries "Default Headphone", then "Default External1", then a
            // literal chosen by bIsHeadphoneXInstalled as set by apoGetEndpoint:
            // "UAPO3-Entertainment" with it, "UAPO3-Surround" without it. A property that is
            // present but empty also moves on to the next name.
            DefaultInternal = GetDefaultFromConfigFile(cfg_enum, "Default Internal", "UAPO3-Surround");
            if (bIsHeadphoneXInstalled)
            {
                DefaultExternal1 = GetDefaultFromConfigFile(cfg_enum, "Default Headphone", "");

                if (DefaultExternal1 == "")
                {
                    DefaultExternal1 = GetDefaultFromConfigFile(cfg_enum, "Default External1", "UAPO3-Entertainment");
                }
            }
            else
            {
                DefaultExternal1 = GetDefaultFromConfigFile(cfg_enum, "Default Headphone", "");

                if (DefaultExternal1 == "")
                {
                    DefaultExternal1 = GetDefaultFromConfigFile(cfg_enum, "Default External1", "UAPO3-Surround");
                }
            }
            // DefaultExternal2 tries "Default External", then "Default External2". Its literal is
            // "UAPO3-Surround" only when bIsStudioSoundInstalled is set and "SS3D" modes exist for
            // external stereo, and "UAPO3-Entertainment" otherwise.
            if (bIsStudioSoundInstalled && IsTechInstalledOnEndPoint(InfoCOMEndpoint, "SS3D", "UAPO3-External Stereo") == true)
            {
                DefaultExternal2 = GetDefaultFromConfigFile(cfg_enum, "Default External", "");
                if (DefaultExternal2 == "")
                {
                    DefaultExternal2 = GetDefaultFromConfigFile(cfg_enum, "Default External2", "UAPO3-Surround");
                }
            }
            else
            {
                DefaultExternal2 = GetDefaultFromConfigFile(cfg_enum, "Default External", "");
                if (DefaultExternal2 == "")
                {
                    DefaultExternal2 = GetDefaultFromConfigFile(cfg_enum, "Default External2", "UAPO3-Entertainment");
                }
            }

            #region Initialize mode from APO
            try
            {
                if (apoEndpoint != null)
                {
                    // This first read fills RALMEDEX_APO_POWER before any mode exists. With
                    // apoCurrentOperatingMode still null, Get falls back to bAPOEnabled, which was
                    // just set to true.
                    apoCommand(ApoCommand.apoGetEnable, 0);

                    // update the GUI as to the current operating mode.
                    apoCurrentOperatingMode = apoEndpoint.OpMode;

                    // Gives apoPrevOperatingMode a non-null value before InitApoModeforEndpoint
                    // issues its put commands.
                    apoPrevOperatingMode = apoCurrentOperatingMode;
                    InitApoModeforEndpoint();
                    // Read again after InitApoModeforEndpoint, so the cached mode matches what the
                    // endpoint reports once the speaker type has been applied;
                    // SavePreviousOperationModes then classifies that mode.
                    apoCurrentOperatingMode = apoEndpoint.OpMode;

                    //get previous op modes
                    SavePreviousOperationModes();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            #endregion

            using (AudioSupport audioSupport = new AudioSupport())
            {
                string sDeviceGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(apoEndpoint.RegistryPath);
                // The endpoint GUID selects which device's notifications arrive; this AudioNotify
                // stays alive until deInit.
                audioNotify = new AudioNotify(mDeviceNotifyCallback, sDeviceGuid, true, true);
            }

            #region Apo_Param

            // Second power read, now against the real mode, so the POWER slot reflects the mode's
            // APOEnable rather than the bAPOEnabled fallback.
            apoCommand(ApoCommand.apoGetEnable, 0);

            // Must follow InitApoModeforEndpoint, because the mode names it matches are built from
            // iDeviceType.
            SetOperatingModeReferences();

            #endregion
            return true;
        }

        /**
        To determine which initial configuration to use for an endpoint, the active op mode, the form factor of the
        endpoint and the last op mode stored in the registry for this endpoint are considered.
        - if the form factor is unknown, the headset connection state is used instead.
        **/
        public void InitApoModeforEndpoint()
        {
            // Requires apoEndpoint.OpMode to be non-null. Its name has the form
            // "ApoOpMode:<mode>/<speaker>", the same form the strings built in
            // SetOperatingModeReferences use.
            string sActiveOpModeForEndpoint = apoEndpoint.OpMode.Name;
            FormFactor newEPFF = FormFactor.kUnknown;
            bool isRTKCodec = false;

            //find the value of the last mode used for this endpoint
            string sSelectedOpModeForEndpoint = "";
            using (RegistryKey appKey = GetAppRegKey(false))
            {
                if (appKey != null)
                {
                    // The value named by the endpoint's registry path holds the last mode string
                    // SetApoRegistryKey stored for a headphone form factor. A missing value reads
                    // as the 0 default and leaves the selection empty.
                    Object oKeyVal = appKey.GetValue(apoEndpoint.RegistryPath, 0);
                    if (oKeyVal.Equals(0) == false)
                    {
                        sSelectedOpModeForEndpoint = oKeyVal.ToString();
                    }
                }
            }

            using (AudioSupport audioSupport = new AudioSupport())
            {
                // The form factor comes from the endpoint's registry data. isRTKCodec, computed
                // from the MM device ID below, changes the headphone choices further down.
                newEPFF = audioSupport.GetEndpointFormFactorFromApoEpRegPath(apoEndpoint.RegistryPath);

                //between Win7 and Win8, GetEndpointFormFactor doesn't work on Win8, which would make the out case Win8 default to
                //speakers. Instead of figuring out a way to identify that it really is plugged in into the
                //jack, search speakers based upon the active op mode
                //IDT also needs this check because the first device plugged in (reported by GetEndpointFormFactor) 
                //is not always the active device used
                string sMMDeviceId = audioSupport.GetMMDevieIDFromApoEndpoint(apoEndpoint.RegistryPath);
                isRTKCodec = audioSupport.IsRTKCodec(sMMDeviceId);
            }

            // When the form factor is unknown, the headset state decides. Null (no answer, or a
            // failed cast in IsHeadsetConnected) and false give speakers; true gives headphones.
            if (newEPFF == FormFactor.kUnknown)
            {
                Nullable<bool> bHeadset = IsHeadsetConnected();
                if (bHeadset.HasValue == false)
                {//no jack found
                    newEPFF = FormFactor.kSpeakers;
                }
                else
                {
                    newEPFF = (bHeadset == true) ? FormFactor.kHeadphone : FormFactor.kSpeakers;
                }
            }

            // Mode names here start with "ApoOpMode:", so "> 0" acts as "present"; a name that
            // began with the marker itself would not match. An internal mode with another form
            // factor keeps kInternalSpeaker and sends no put command.
            if (sActiveOpModeForEndpoint.IndexOf("Internal") > 0)
            {
                //Ep op mode is = Internal
                iDeviceType = (int)DeviceType.kInternalSpeaker;

                if (newEPFF == FormFactor.kHeadphone)
                {
                    // Example: active "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo", headphone
                    // form factor and stored "ApoOpMode:UAPO3-3D/UAPO3-External Stereo" give
                    // kExternalSpeaker; with nothing stored they give kHeadphones.
                    if (sSelectedOpModeForEndpoint.Contains("UAPO3-External Stereo") == true)
                        iDeviceType = (int)DeviceType.kExternalSpeaker;
                    else
                        iDeviceType = (int)DeviceType.kHeadphones;

                    apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                }
                else if (newEPFF == FormFactor.kHEADSET)
                {
                    // An internal mode on a headset form factor is reported as an external
                    // speaker.
                    iDeviceType = (int)DeviceType.kExternalSpeaker; //use "internal" mode, but indicate external
                    apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                }
                else if (newEPFF == FormFactor.kSpeakers)
                {
                    // A speaker form factor gives the internal speaker when
                    // bIsStudioSoundInstalled is set and the external speaker otherwise; the same
                    // rule recurs in the later speaker branches.
                    if (bIsStudioSoundInstalled)
                    {
                        iDeviceType = (int)DeviceType.kInternalSpeaker;
                    }
                    else
                    {
                        iDeviceType = (int)DeviceType.kExternalSpeaker;
                    }

                    apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                }
            }
            else if (sActiveOpModeForEndpoint.IndexOf("External") > 0)
            {
                // An external mode on a speaker form factor follows the same
                // internal-versus-external rule, keyed on bIsStudioSoundInstalled.
                if (newEPFF == FormFactor.kSpeakers)
                {
                    if (bIsStudioSoundInstalled)
                    {
                        iDeviceType = (int)DeviceType.kInternalSpeaker;
                    }
                    else
                    {
                        iDeviceType = (int)DeviceType.kExternalSpeaker;
                    }

                    apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                }
                else if (newEPFF == FormFactor.kHeadphone)
                {
                    // A headphone form factor with an external mode stays external when all of
                    // these hold: "SS3D" modes exist for external stereo, the active mode is no
                    // content mode and not "UAPO3-HPX Off", and isRTKCodec is false. Otherwise the
                    // nested tests choose external when the mode is not a headphone mode,
                    // isRTKCodec is false, "HPX" content modes exist for external stereo and the
                    // active mode is a content or HPX Off mode. They also choose external when the
                    // stored selection is external stereo and isRTKCodec is true; in every other
                    // case they choose headphones.
                    if (IsTechInstalledOnEndPoint((SRSCOMEndpointInfo)apoEndpoint, "SS3D", "UAPO3-External Stereo") == true &&
                        sActiveOpModeForEndpoint.IndexOf("UAPO3-Entertainment") == -1 &&
                        sActiveOpModeForEndpoint.IndexOf("UAPO3-Sports") == -1 &&
                        sActiveOpModeForEndpoint.IndexOf("UAPO3-Game") == -1 &&
                        sActiveOpModeForEndpoint.IndexOf("UAPO3-Communication") == -1 &&
                        sActiveOpModeForEndpoint.IndexOf("UAPO3-HPX Off") == -1 &&
                        isRTKCodec == false)
                    {
                        //no headset exists, use speakers for IO pin
                        iDeviceType = (int)DeviceType.kExternalSpeaker;
                        apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                    }
                    else
                    {
                        //ep is currently set for Speakers b/c a speakers op mode, but ep is fit for headphone use
                        //switch to headphones. stay speakers if all op mods are for HP.
                        if ((sActiveOpModeForEndpoint.IndexOf("UAPO3-Headphone") == -1) &&
                            (isRTKCodec == false) &&
                            IsTechInstalledOnEndPoint((SRSCOMEndpointInfo)apoEndpoint, "HPX", "UAPO3-External Stereo") == true &&
                            (sActiveOpModeForEndpoint.IndexOf("UAPO3-Entertainment") > 0 ||
                             sActiveOpModeForEndpoint.IndexOf("UAPO3-Sports") > 0 ||
                             sActiveOpModeForEndpoint.IndexOf("UAPO3-Game") > 0 ||
                             sActiveOpModeForEndpoint.IndexOf("UAPO3-Communication") > 0 ||
                             sActiveOpModeForEndpoint.IndexOf("UAPO3-HPX Off") > 0))
                        {
                            iDeviceType = (int)DeviceType.kExternalSpeaker;
                            apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                        }
                        else if (sSelectedOpModeForEndpoint.Contains("UAPO3-External Stereo") == true && isRTKCodec != false)
                        {
                            iDeviceType = (int)DeviceType.kExternalSpeaker;
                            apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                        }
                        else
                        {//HPX is installed on ep and HP mode set for speakers form factor
                            // Example: active "ApoOpMode:UAPO3-Surround/UAPO3-External Stereo",
                            // headphone form factor, isRTKCodec true and nothing stored. The first
                            // test fails on isRTKCodec, and both nested tests fail as well, so
                            // kHeadphones is chosen.
                            iDeviceType = (int)DeviceType.kHeadphones;
                            apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                        }
                    }
                }
                else
                {//op mode is for External, restore ext mode without further ado
                    // Any other form factor, headset included, keeps an external mode on
                    // kExternalSpeaker.
                    iDeviceType = (int)DeviceType.kExternalSpeaker;
                    apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                }
            }
            else if (newEPFF == FormFactor.kSpeakers)
            {
                // Reached when the mode is neither internal nor external, for example a headphone
                // mode; speakers again give internal or external depending on
                // bIsStudioSoundInstalled.
                if (bIsStudioSoundInstalled)
                {
                    iDeviceType = (int)DeviceType.kInternalSpeaker;
                }
                else
                {
                    iDeviceType = (int)DeviceType.kExternalSpeaker;
                }

                apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
            }
            else if (newEPFF == FormFactor.kHEADSET)
            {
                // With a headset form factor every path of this branch ends in kExternalSpeaker;
                // the tests only decide which block issues the put.
                if (IsTechInstalledOnEndPoint((SRSCOMEndpointInfo)apoEndpoint, "SS3D", "UAPO3-External Stereo") == true &&
                    sActiveOpModeForEndpoint.IndexOf("UAPO3-Entertainment") == -1 &&
                    sActiveOpModeForEndpoint.IndexOf("UAPO3-Sports") == -1 &&
                    sActiveOpModeForEndpoint.IndexOf("UAPO3-Game") == -1 &&
                    sActiveOpModeForEndpoint.IndexOf("UAPO3-Communication") == -1 &&
                    sActiveOpModeForEndpoint.IndexOf("UAPO3-HPX Off") == -1)
                {
                    //no headset exists, use speakers for IO pin
                    iDeviceType = (int)DeviceType.kExternalSpeaker;
                    apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                }
                else
                {
                    if ((sActiveOpModeForEndpoint.IndexOf("UAPO3-Headphone") == -1) &&
                        IsTechInstalledOnEndPoint((SRSCOMEndpointInfo)apoEndpoint, "HPX", "UAPO3-External Stereo") == true &&
                        (sActiveOpModeForEndpoint.IndexOf("UAPO3-Entertainment") > 0 ||
                         sActiveOpModeForEndpoint.IndexOf("UAPO3-Sports") > 0 ||
                         sActiveOpModeForEndpoint.IndexOf("UAPO3-Game") > 0 ||
                         sActiveOpModeForEndpoint.IndexOf("UAPO3-Communication") > 0 ||
                         sActiveOpModeForEndpoint.IndexOf("UAPO3-HPX Off") > 0))
                    {
                        iDeviceType = (int)DeviceType.kExternalSpeaker;
                        apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                    }
                    else
                    {
                        iDeviceType = (int)DeviceType.kExternalSpeaker;
                        apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
                    }
                }
            }
            else
            {
                // Remaining cases, such as a headphone form factor with a headphone mode: a stored
                // external stereo selection keeps external speakers, and anything else gives
                // headphones.
                if (sSelectedOpModeForEndpoint.Contains("UAPO3-External Stereo"))
                {
                    iDeviceType = (int)DeviceType.kExternalSpeaker;
                }
                else
                {
                    iDeviceType = (int)DeviceType.kHeadphones;
                }

                apoCommand(ApoCommand.apoPutSpeakerType, iDeviceType);
            }
            // Pulls every parameter once the speaker type is set, so the cache matches the mode
            // chosen by the put above.
            apoCommand(ApoCommand.apoGetParams, 0);
        }
        #endregion

        #region Registry
        /// <summary>
        /// Values written by SetRegistryHeadsetValue; IsHeadsetConnected treats only
        /// DEVICE_CONNECTED_STATUS as connected.
        /// </summary>
        const int DEVICE_CONNECTED_STATUS = 2;
        const int DEVICE_DISCONNECTED_STATUS = 0;

        /// <summary>
        /// Writes the headset state as a DWORD under the endpoint's registry path in HKLM.
        /// CreateSubKey there needs write access; any failure, access denial included, is swallowed
        /// and the call simply returns.
        /// </summary>
        public void SetRegistryHeadsetValue(bool headset_connected)
        {
            // GUI still has a registry value that no longer gets set by APO
            // Since we're not depending on the registry, just set this value
            // so the GUI is updated
            try
            {
                if (apoEndpoint != null)
                {
                    using (RegistryKey oSettingNode = Registry.LocalMachine.CreateSubKey(apoEndpoint.RegistryPath))
                    {
                        if (oSettingNode != null)
                        {
                            // IsHeadsetConnected reads a value of this name (registry value names
                            // ignore case) from the application key, not from this endpoint key.
                            string value = "{66E88EA2-A239-4e1f-82FF-2F45359AEC94},9";
                            oSettingNode.SetValue(value, headset_connected ? DEVICE_CONNECTED_STATUS : DEVICE_DISCONNECTED_STATUS);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        public bool bNoiseReductionOn { get; private set; }
        /// <summary>
        /// Set by apoGetEndpoint from the mode names of the endpoints it examines, including
        /// endpoints it ends up rejecting. They steer the defaults in apoInit, the power logic in
        /// Get and the speaker type rules in InitApoModeforEndpoint.
        /// </summary>
        public bool bIsHeadphoneXInstalled { get; private set; }
        public bool bIsStudioSoundInstalled { get; private set; }

        public bool GeqEnable{ get; set; }
        #endregion

        #region Intel DSP

        /// <summary>
        /// The writable form creates the key when it is missing and can throw when access is
        /// denied; the read-only form returns null when the key is missing. Callers dispose the key
        /// with using and test it for null.
        /// </summary>
        public static RegistryKey GetAppRegKey(bool writable)
        {
            string appKeyPath = @"Software\NORRELIX Labs\APO\APO GUI";

            if (writable)
                return Registry.LocalMachine.CreateSubKey(appKeyPath);
            else
                return Registry.LocalMachine.OpenSubKey(appKeyPath, false);
        }
        #endregion

        /// <summary>
        /// The speaker part after '/' in mode names for the current iDeviceType. An unknown type
        /// gives "", which makes CheckName in ToggleApoOnOff ignore the speaker part.
        /// </summary>
        public string SpeakerUAPOString
        {
            get
            {
                switch (iDeviceType)
                {
                    case (int)DeviceType.kInternalSpeaker:
                        return "UAPO3-Internal Stereo";
                    case (int)DeviceType.kHeadphones:
                        return HeadphoneString;
                    case (int)DeviceType.kExternalSpeaker:
                        return "UAPO3-External Stereo";
                    case (int)DeviceType.kDockingStation:
                        return "UAPO3-Docking Station";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Name of the registry value holding the last mode per speaker type, and the middle part
        /// of the level value names. The docking station shares "Internal" with the internal
        /// speaker, so both read and write the same entries; unknown types give "".
        /// </summary>
        public string SpeakerString
        {
            get
            {
                switch (iDeviceType)
                {
                    case (int)DeviceType.kInternalSpeaker:
                        return "Internal";
                    case (int)DeviceType.kHeadphones:
                        return "Headphones";
                    case (int)DeviceType.kExternalSpeaker:
                        return "External";
                    case (int)DeviceType.kDockingStation:
                        return "Internal";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Display label per device type; the docking station again shares the internal label.
        /// </summary>
        public string OutputString
        {
            get
            {
                switch (iDeviceType)
                {
                    case (int)DeviceType.kInternalSpeaker:
                        return "INTERNAL";
                    case (int)DeviceType.kHeadphones:
                        return "EXTERNAL 1";
                    case (int)DeviceType.kExternalSpeaker:
                        return "EXTERNAL 2";
                    case (int)DeviceType.kDockingStation:
                        return "INTERNAL";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// An ArgumentException from the property lookup yields default_mode; any other exception
        /// reaches the caller. The parameter doubles as the result variable.
        /// </summary>
        private static string GetDefaultFromConfigFile(SRSAPOConfigEnumerator ce, string prop_name, string default_mode)
        {
            try
            {
                SRSAPOConfigProperty prop = ce[prop_name];
                default_mode = prop.Value;
            }
            catch (ArgumentException)
            {
            }

            return default_mode;
        }

        /// <summary>
        /// Walks all endpoints, but inside the loop only the system default one can be accepted,
        /// and only when the tech for the requested type is installed and its form factor fits.
        /// Internal speaker needs "SS3D" internal modes and a speaker form factor; speakers need
        /// "SS3D" modes and a headset form factor. Headphones need "HPX" headphone modes and a
        /// headphone form factor, and default needs nothing more. If none is accepted, the first
        /// enumerated endpoint gets a second try.
        /// </summary>
        public bool apoGetEndpoint(AudioNotify audio_notify_temp, RalmedexDeviceEndpointType nRalmedexDeviceType)
        {
            SRSCOMEndpointInfo searchEndpoint = null, approvedEndpoint = null;
            string device_id = null;

            ISRSEndpointEnumerator list = apoSystem.EnumerateSRSEndpoints();
            if (list == null)
            {
                // An enumeration failure leaves apoEndpoint null.
                apoEndpoint = approvedEndpoint;
                return false;
            }

            while ((searchEndpoint = list.Next()) != null)
            {
                // The MM device ID is only used when the registry path contains no '{'.
                device_id = audio_notify_temp.GetMMDevieIDFromApoEndpoint(searchEndpoint.RegistryPath);

                //Pass: Create string to just compare last '{'
                string guidDevID = searchEndpoint.RegistryPath;
                // The first endpoint seen is kept as the fallback candidate for the tests after
                // the loop.
                if (approvedEndpoint == null)
                    approvedEndpoint = searchEndpoint;

                // The default check uses the part of the registry path from its last '{'; for
                // example "A{B}{C}" gives "{C}". Without any '{' the MM device ID is cut the same
                // way, and if that has none either, the full registry path is used.
                int lastOpenCurlyBrace = searchEndpoint.RegistryPath.LastIndexOf('{');
                if (lastOpenCurlyBrace != -1)
                    guidDevID = searchEndpoint.RegistryPath.Substring(lastOpenCurlyBrace);
                else
                    if ((device_id != null) && (device_id != ""))
                    {
                        lastOpenCurlyBrace = device_id.LastIndexOf('{');
                        if (lastOpenCurlyBrace != -1)
                            guidDevID = device_id.Substring(lastOpenCurlyBrace);
                    }

                // Non-default endpoints never reach the type tests; they matter only as the
                // first-endpoint fallback.
                if (audio_notify_temp.IsDefaultEndpoint(guidDevID) == true)
                {
                    switch (nRalmedexDeviceType)
                    {
                        case RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER:
                            {
                                using (AudioSupport audioSupport = new AudioSupport())
                                {
                                    // Besides the endpoint, acceptance records the other tech. The
                                    // internal-speaker and speaker choices look for "HPX" content
                                    // modes on external stereo, and the headphone choice looks for
                                    // "SS3D" modes on external stereo.
                                    bIsStudioSoundInstalled = IsTechInstalledOnEndPoint(searchEndpoint, "SS3D", "UAPO3-Internal Stereo");
                                    if (bIsStudioSoundInstalled == true)
                                    {
                                        FormFactor ff = audioSupport.GetEndpointFormFactorFromApoEpRegPath(searchEndpoint.RegistryPath);
                                        if (ff == FormFactor.kSpeakers)
                                        {
                                            apoEndpoint = searchEndpoint;
                                            bIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(searchEndpoint, "HPX", "UAPO3-External Stereo");
                                            return true;
                                        }
                                    }
                                }
                                break;
                            }
                        case RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS:
                            {
                                using (AudioSupport audioSupport = new AudioSupport())
                                {
                                    bIsStudioSoundInstalled = IsTechInstalledOnEndPoint(searchEndpoint, "SS3D", "UAPO3-Internal Stereo") ||
                                        IsTechInstalledOnEndPoint(searchEndpoint, "SS3D", "UAPO3-External Stereo");
                                    if (bIsStudioSoundInstalled == true)
                                    {
                                        FormFactor ff = audioSupport.GetEndpointFormFactorFromApoEpRegPath(searchEndpoint.RegistryPath);
                                        if (ff == FormFactor.kHEADSET)
                                        {
                                            apoEndpoint = searchEndpoint;
                                            bIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(searchEndpoint, "HPX", "UAPO3-External Stereo");
                                            return true;
                                        }
                                    }
                                }
                                break;
                            }
                        case RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES:
                            {
                                using (AudioSupport audioSupport = new AudioSupport())
                                {
                                    bIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(searchEndpoint, "HPX", "UAPO3-Headphone");
                                    if (bIsHeadphoneXInstalled == true)
                                    {
                                        FormFactor ff = audioSupport.GetEndpointFormFactorFromApoEpRegPath(searchEndpoint.RegistryPath);

                                        if (ff == FormFactor.kHeadphone)
                                        {
                                            apoEndpoint = searchEndpoint;
                                            bIsStudioSoundInstalled = IsTechInstalledOnEndPoint(searchEndpoint, "SS3D", "UAPO3-External Stereo");
                                            return true;
                                        }
                                    }
                                }
                                break;
                            }
                        case RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_DEFAULT:
                            {
                                if (audio_notify_temp.IsDefaultEndpoint(guidDevID) == true)
                                {
                                    apoEndpoint = searchEndpoint;
                                    return true;
                                }
                            }
                            break;
                    }
                }
            }

            // no default endpoint matched, fall back to the first endpoint found
            if (approvedEndpoint == null)
                return false;

            // The fallback applies the same form factor rules to the first endpoint, but here
            // "HPX" counts when present for either headphone or external stereo.
            // RALMEDEX_APO_ENDPOINT_DEFAULT has no fallback, so a missing default endpoint returns
            // false.
            if (nRalmedexDeviceType == RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS)
            {
                using (AudioSupport audioSupport = new AudioSupport())
                {
                    bIsStudioSoundInstalled = IsTechInstalledOnEndPoint(approvedEndpoint, "SS3D", "UAPO3-Internal Stereo") ||
                        IsTechInstalledOnEndPoint(approvedEndpoint, "SS3D", "UAPO3-External Stereo");
                    if (bIsStudioSoundInstalled == true)
                    {
                        FormFactor ff = audioSupport.GetEndpointFormFactorFromApoEpRegPath(approvedEndpoint.RegistryPath);
                        if (ff == FormFactor.kHEADSET)
                        {
                            apoEndpoint = approvedEndpoint;
                            bIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(approvedEndpoint, "HPX", "UAPO3-Headphone") ||
                                IsTechInstalledOnEndPoint(approvedEndpoint, "HPX", "UAPO3-External Stereo");
                            return true;
                        }
                    }
                }
            }
            else if (nRalmedexDeviceType == RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES)
            {
                using (AudioSupport audioSupport = new AudioSupport())
                {
                    bIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(approvedEndpoint, "HPX", "UAPO3-Headphone") ||
                        IsTechInstalledOnEndPoint(approvedEndpoint, "HPX", "UAPO3-External Stereo");
                    if (bIsHeadphoneXInstalled == true)
                    {
                        FormFactor ff = audioSupport.GetEndpointFormFactorFromApoEpRegPath(approvedEndpoint.RegistryPath);
                        if (ff == FormFactor.kHeadphone)
                        {
                            apoEndpoint = approvedEndpoint;
                            bIsStudioSoundInstalled = IsTechInstalledOnEndPoint(approvedEndpoint, "SS3D", "UAPO3-External Stereo");
                            return true;
                        }
                    }
                }
            }
            else if (nRalmedexDeviceType == RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER)
            {
                using (AudioSupport audioSupport = new AudioSupport())
                {
                    bIsStudioSoundInstalled = IsTechInstalledOnEndPoint(approvedEndpoint, "SS3D", "UAPO3-Internal Stereo");
                    if (bIsStudioSoundInstalled == true)
                    {
                        FormFactor ff = audioSupport.GetEndpointFormFactorFromApoEpRegPath(approvedEndpoint.RegistryPath);
                        if (ff == FormFactor.kSpeakers)
                        {
                            apoEndpoint = approvedEndpoint;
                            bIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(approvedEndpoint, "HPX", "UAPO3-Headphone") ||
                                IsTechInstalledOnEndPoint(approvedEndpoint, "HPX", "UAPO3-External Stereo");
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An index past the end gives -1; a negative index throws ArgumentOutOfRangeException from
        /// the ArrayList.
        /// </summary>
        public int GetHeadphoneEqIdAt(int index)
        {
            if (HeadphoneInfoList.Count <= index)
            {
                return -1;
            }

            HpeqType hp = (HpeqType)HeadphoneInfoList[index];
            return (int)hp.index;
        }

        /// <summary>
        /// Every entry is checked and the last one whose name contains Name wins. Example: entries
        /// "X One" and "X Two" with Name "X" give the index of "X Two". No match gives -1, and an
        /// empty Name matches every entry.
        /// </summary>
        public int GetHeadphoneIdbyName(string Name)
        {
            int nCount = HeadphoneInfoList.Count;
            int index = -1;
            for (int i = 0; i < nCount; i++)
            {
                HpeqType hp = (HpeqType)HeadphoneInfoList[i];
                if (hp.Name.Contains(Name)==true)
                    index = (int)hp.index;
            }

            return index;
        }


        /// <summary>
        /// Same range rule as GetHeadphoneEqIdAt, with "" for an index past the end.
        /// </summary>
        public string GetHeadphoneNameAt(int index)
        {
            if (HeadphoneInfoList.Count <= index)
            {
                return "";
            }

            HpeqType hp = (HpeqType)HeadphoneInfoList[index];
            return hp.Name;

        }

        /// <summary>
        /// Reads the file name from the current mode's "HPX-DTSCS File" string control and hands it
        /// to a new CoHpeq object. It then indexes from 0 upward until the indexer throws, which
        /// ends the loop. The list is not cleared first, so each call appends the whole set again.
        /// </summary>
        public void GetHeadphoneInfoFromApo()
        {
            HpeqType hpeq;

            IHpeqInfo myHpeqInfo = null;
            string szDTSCS;

            // With no current mode or no such control this yields "", which is still passed on.
            GetStrUTSControl("HPX-DTSCS File", out szDTSCS);
            try
            {
                myHpeqInfo = (IHpeqInfo)new CoHpeq();
            }
            catch (Exception)
            {
                return;
            }
            if (myHpeqInfo != null)
            {
                try
                {
                    // A failure to create the object or to assign the name returns with the list
                    // unchanged.
                    myHpeqInfo.DtscsName = szDTSCS;
                }
                catch (Exception)
                {
                    return;
                }
                uint indexUint = 0;
                try
                {
                    while (true)
                    {
                        hpeq = myHpeqInfo[indexUint];
                        HeadphoneInfoList.Add(hpeq);
                        indexUint += 1;
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Mode names are matched in full as "ApoOpMode:&lt;mode&gt;/&lt;speaker&gt;", with the
        /// speaker part taken from iDeviceType. Example: kExternalSpeaker gives
        /// "ApoOpMode:UAPO3-Surround/UAPO3-External Stereo" for the surround reference. An unknown
        /// type leaves the speaker part empty, so only names ending in "/" could match. Fields are
        /// not cleared first, so references from an earlier speaker type survive where no mode
        /// matches now.
        /// </summary>
        public void SetOperatingModeReferences()
        {
            string baselineStr;
            string threeDeeStr;
            string surroundStr;
            string stereoWideStr;
            string stereoFrontStr;
            string stereoTradStr;
            string entertainmentStr;
            string musicStr;
            string gamesStr;
            string sportsStr;
            string coummunicationStr;
            string autoStr;

            string speakerUapoStr = "";
            switch (iDeviceType)
            {
                case (int)DeviceType.kInternalSpeaker:
                    speakerUapoStr = "UAPO3-Internal Stereo";
                    break;
                case (int)DeviceType.kHeadphones:
                    speakerUapoStr = HeadphoneString;
                    break;
                case (int)DeviceType.kExternalSpeaker:
                    speakerUapoStr = "UAPO3-External Stereo";
                    break;
                case (int)DeviceType.kDockingStation:
                    speakerUapoStr = "UAPO3-Docking Station";
                    break;
            }

            baselineStr = String.Format("ApoOpMode:UAPO3-Baseline/{0}", speakerUapoStr);
            threeDeeStr = String.Format("ApoOpMode:UAPO3-3D/{0}", speakerUapoStr);
            surroundStr = String.Format("ApoOpMode:UAPO3-Surround/{0}", speakerUapoStr);
            stereoWideStr = String.Format("ApoOpMode:UAPO3-Stereo Wide/{0}", speakerUapoStr);
            stereoFrontStr = String.Format("ApoOpMode:UAPO3-Stereo Front/{0}", speakerUapoStr);
            stereoTradStr = String.Format("ApoOpMode:UAPO3-RALMEDEX Stereo Traditional/{0}", speakerUapoStr);
            autoStr = String.Format("ApoOpMode:UAPO3-Automatic/{0}", speakerUapoStr);
            entertainmentStr = String.Format("ApoOpMode:UAPO3-Entertainment/{0}", speakerUapoStr);
            musicStr = String.Format("ApoOpMode:UAPO3-Music/{0}", speakerUapoStr);
            gamesStr = String.Format("ApoOpMode:UAPO3-Game/{0}", speakerUapoStr);
            sportsStr = String.Format("ApoOpMode:UAPO3-Sports/{0}", speakerUapoStr);
            coummunicationStr = String.Format("ApoOpMode:UAPO3-Communications/{0}", speakerUapoStr);
            

            string checkStr;
            MelveVel.SRSAPOOpModeEnumerator modeEnum = apoEndpoint.GetOpModeEnumerator();
            MelveVel.SRSOperatingMode mode = modeEnum.Next();
            while (mode != null)
            {
                checkStr = mode.Name; 

                if (checkStr == baselineStr)
                {
                    apoBaselineOperatingMode = mode;
                }
                else if (checkStr == threeDeeStr) {
                    apo3DOperatingMode = mode;
                }
                else if (checkStr == surroundStr) {
                    apoSurroundOperatingMode = mode;
                }
                else if (checkStr == stereoWideStr) {
                    apoStereoWideOperatingMode = mode;
                }
                else if (checkStr == stereoFrontStr) {
                    apoStereoFrontOperatingMode = mode;
                } 
                else if (checkStr == entertainmentStr) {
                    apoEntertainmentOperatingMode = mode;
                } 
                else if (checkStr == musicStr)
                {
                    apoMusicOperatingMode = mode;
                }
                else if (checkStr == gamesStr) {  
                    apoGamesOperatingMode = mode;
                }
                else if (checkStr == sportsStr)
                {
                    apoSportsOperatingMode = mode;
                }
                else if (checkStr == coummunicationStr)
                {
                    apoCommunicationOperatingMode = mode;
                }
                else if (checkStr == autoStr)
                {
                    apoAutomaticOperatingMode = mode;
                }
                else if (checkStr == stereoTradStr)
                {
                    apoStereoTraditionalOperatingMode = mode;
                }

                mode = modeEnum.Next();
            }
        }

        #region Param Calls
        /// <summary>
        /// Refreshes every slot in ParamId order. Get catches its own exceptions, so one failing
        /// parameter leaves its slot unchanged and the loop carries on.
        /// </summary>
        public void apoPullValues()
        {
            for (int i = 0; i < (int)ParamId.RALMEDEX_APO_COUNT; i++)
            {
                // The second argument is only a copy; Get reports its result through apoParams.
                Get((ParamId)i, apoParams[i]);
            }
        }

        /// <summary>
        /// True only when both substrings occur, found with the culture-sensitive IndexOf(string).
        /// An empty substring is found at index 0, so CheckName(x, "", y) depends only on y.
        /// </summary>
        public static bool CheckName(string strCheck, string str1, string str2)
        {
            if (strCheck.IndexOf(str1) == -1)
            {
                return false;
            }

            if (strCheck.IndexOf(str2) == -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the HKLM path of the endpoint's FxProperties under the render devices. An empty
        /// GUID returns early and leaves sDockingStationKey unchanged.
        /// </summary>
        public void GetDockingStationKey()
        {
            string GUID;
            using (AudioSupport support = new AudioSupport())
            {
                GUID = support.GetEndpointGuidFromAPOEndpoint(apoEndpoint.RegistryPath);
                if (string.IsNullOrEmpty(GUID))
                {
                    return;
                }
            }
            sDockingStationKey = "Software\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\Render\\" +
                string.Format(@"{0}\FxProperties", GUID);

        }
        const string APO_FORWARD = "UAPO3-";
        const string APO_INTERNAL = APO_FORWARD + "Internal Stereo";
        const string APO_HEADPHONE = APO_FORWARD + "Headphone";
        const string APO_EXTERNAL = APO_FORWARD + "External Stereo";
        const string APO_DOCKINGSTATION = APO_FORWARD + "Docking Station";


        /// <summary>
        /// Connected means a value of that name exists under the key and is not the integer 0; a
        /// missing key or value reads as not connected.
        /// </summary>
        bool IsDockingStationConnected()
        {
            bool bConnected = false;
            using (RegistryKey fxSubKey = Registry.LocalMachine.OpenSubKey(sDockingStationKey))
            {
                if (fxSubKey != null)
                {
                    object oType = fxSubKey.GetValue("{3BA0CD54-830F-4551-A6EB-F3EAB68E3700},13", 0);
                    if (oType != null && oType.Equals(0) == false)
                    { //Docking station type
                        bConnected = true;
                    }
                }
            }
            return bConnected;
        }

        /// <summary>
        /// Builds the full default mode name for the current speaker type. The docking station and
        /// unknown types leave it "", which GetOpModeNumfromStr turns into _eCount before
        /// SetOpMode.
        /// </summary>
        bool SetToDefaultOperationMode()
        {
            string strOperationMode = "";
            switch (iDeviceType)
            {
                case (int)DeviceType.kInternalSpeaker:
                    strOperationMode = "ApoOpMode:" + DefaultInternal + "/" + APO_INTERNAL;
                    break;
                case (int)DeviceType.kHeadphones:
                    strOperationMode = "ApoOpMode:" + DefaultExternal1 + "/" + HeadphoneString;
                    break;
                case (int)DeviceType.kExternalSpeaker:
                    strOperationMode = "ApoOpMode:" + DefaultExternal2 + "/" + APO_EXTERNAL;
                    break;
            }

            return SetOpMode(GetOpModeNumfromStr(strOperationMode));
        }
        /// <summary>
        /// nVal is a by-value copy, so writes to it are scratch work and results reach callers only
        /// through apoParams. A failed control read leaves the slot as it was. POWER,
        /// OPERATION_MODE, DEFAULT and ADVLEVEL write their slot without setting bSuccess, so they
        /// return false; apoCommand ignores Get's result.
        /// </summary>
        public bool Get(ParamId eParam, long nVal)
        {
            bool bSuccess = false;
            string opMode = "";
            string strProduct = "";

            nVal = apoParams[(int)eParam];
            try
            {
                switch (eParam)
                {
                    // Starts from the mode's APOEnable, or from bAPOEnabled while no mode exists.
                    // If that is on, or only "SS3D" is installed, a mode name without "UAPO3-HPX
                    // Off" or "UAPO3-Off" (case ignored) makes the slot 1, and an off mode makes
                    // it 0. A disabled mode with "HPX" installed keeps its raw value.
                    case ParamId.RALMEDEX_APO_POWER:
                        if (apoCurrentOperatingMode != null)
                        {
                            apoParams[(int)eParam] = apoCurrentOperatingMode.APOEnable;
                        }
                        else
                        {
                            apoParams[(int)eParam] = bAPOEnabled ? 1 : 0;
                        }
                        if (apoParams[(int)eParam] > 0 || (!bIsHeadphoneXInstalled && bIsStudioSoundInstalled))
                        {
                            opMode = GetOpModeStr(apoCurrentOperatingMode);
                            if (opMode.IndexOf("UAPO3-HPX Off",StringComparison.OrdinalIgnoreCase) == -1 &&
                                opMode.IndexOf("UAPO3-Off", StringComparison.OrdinalIgnoreCase) == -1)
                            {
                                apoParams[(int)eParam] = 1;

                                // With only "SS3D" installed the slot is rebuilt. For headphones
                                // it comes from the stored headphone power status (1 when nothing
                                // valid is stored), which is also written into the mode; other
                                // types force the mode's APOEnable to 1. Example: headphones,
                                // stored status 0 and mode
                                // "ApoOpMode:UAPO3-Surround/UAPO3-Headphone" give slot 0.
                                if (bIsStudioSoundInstalled && !bIsHeadphoneXInstalled)
                                {
                                    if (iDeviceType == (int)DeviceType.kHeadphones)
                                    {
                                        if (apoCurrentOperatingMode != null)
                                        {
                                            int nPowerStatus = 0;
                                            GetSS3DHeadphonePowerStatus(ref nPowerStatus);
                                            apoCurrentOperatingMode.APOEnable = nPowerStatus;
                                            apoParams[(int)eParam] = (apoCurrentOperatingMode.APOEnable == 0) ? 0 : 1;
                                        }
                                    }
                                    else
                                    {
                                        apoCurrentOperatingMode.APOEnable = 1;
                                        apoParams[(int)eParam] = (apoCurrentOperatingMode.APOEnable == 0) ? 0 : 1;
                                    }
                                }
                            }
                            else
                            {
                                apoParams[(int)eParam] = 0;

                                // With only "SS3D" installed and a type other than headphones, an
                                // off mode still gets APOEnable 1 while the slot reads 0.
                                if (bIsStudioSoundInstalled && !bIsHeadphoneXInstalled && iDeviceType != (int)DeviceType.kHeadphones)
                                {
                                    apoCurrentOperatingMode.APOEnable = 1;
                                }
                            }
                        }
                        break;
                    case ParamId.RALMEDEX_APO_EFFECT_VOL:
                        // On Win 8.1 without bIntelGui the prefixed name "MFX:SS3D-TVolHD Enable"
                        // is read; with bIntelGui, or on older systems, the unprefixed name is
                        // read. GEQ enable below follows the same rule.
                        if (bWin81 == true)
                        {
                            if (bIntelGui == true)
                            {
                                bSuccess = GetUTSControl("SS3D-TVolHD Enable", out nVal);
                            }
                            else
                            {
                                bSuccess = GetUTSControl("MFX:SS3D-TVolHD Enable", out nVal);
                            }
                        }
                        else
                        {
                            bSuccess = GetUTSControl("SS3D-TVolHD Enable", out nVal);
                        }

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;

                    case ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST:
                        bSuccess = GetUTSControl("SS3D-TBHD Boost Enable", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;

                    // Derived from the speaker part of the current mode name, case ignored, in
                    // DeviceType numbers. A missing mode or an unknown suffix leaves the slot
                    // unchanged and returns false.
                    case ParamId.RALMEDEX_APO_OUT_TYPE:

                        // out put the mode.
                        opMode = GetOpModeStr(apoCurrentOperatingMode);

                        bSuccess = true;
                        if (opMode.IndexOf("UAPO3-Internal Stereo",StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            nVal = (int)DeviceType.kInternalSpeaker;
                        }
                        else if (opMode.IndexOf("UAPO3-Headphone", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            nVal = (int)DeviceType.kHeadphones;
                        }
                        else if (opMode.IndexOf("UAPO3-External Stereo", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            nVal = (int)DeviceType.kExternalSpeaker;
                        }
                        else if (opMode.IndexOf("UAPO3-Docking Station", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            nVal = (int)DeviceType.kDockingStation;
                        }
                        else
                        {
                            bSuccess = false;
                        }

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;

                    case ParamId.RALMEDEX_APO_DEFAULT:
                        apoParams[(int)eParam] = 0;
                        break;

                    // GetUTSProperty fails only when no mode exists, and then its empty string
                    // falls to the final else. A product name not in this list also returns false
                    // and leaves the slot unchanged.
                    case ParamId.RALMEDEX_APO_PRODUCT:

                        bSuccess = GetUTSProperty(out strProduct);

                        if (strProduct == "SRS Premium Sound")
                        {
                            nVal = (int)ProductType.PremiumSound;
                        }
                        else if (strProduct == "SRS Premium Sound 2")
                        {
                            nVal = (int)ProductType.PremiumSound2;
                        }
                        else if (strProduct == "SRS TruBass+")
                        {
                            nVal = (int)ProductType.TruBassPlus;
                        }
                        else if (strProduct == "SRS Premium Voice Pro 2")
                        {
                            nVal = (int)ProductType.PremiumVoicePro2;
                        }
                        else if (strProduct == "RALMEDEX Headphone-X")
                        {
                            nVal = (int)ProductType.HeadphoneX;
                        }
                        else if (strProduct == "RALMEDEX Studio Sound (Win 7/8)")
                        {
                            nVal = (int)ProductType.StudioSound3D;
                        }
                        else if (strProduct == "RALMEDEX Studio Sound (Win 8.1)")
                        {
                            nVal = (int)ProductType.StudioSound3D;
                        }
                        else if (strProduct == "RALMEDEX Audio (Win 8.1)")
                        {
                            nVal = (int)ProductType.RalmedexAudio;
                        }
                        else if (strProduct == "RALMEDEX Audio (Win 7/8)")
                        {
                            nVal = (int)ProductType.RalmedexAudio;
                        }
                        else
                        {
                            bSuccess = false;
                        }

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;

                    // The level controls map to slots: bass to BASS, "SS3D-Definition Level" to
                    // DEFINITION and "SS3D-DC Level" to CLARITY. SetAdvLevelDefaults calls the
                    // last two treble and voice.
                    case ParamId.RALMEDEX_APO_BASS:
                        bSuccess = GetUTSControl("SS3D-TBHD Level", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;

                    case ParamId.RALMEDEX_APO_DEFINITION:
                        bSuccess = GetUTSControl("SS3D-Definition Level", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }
                        break;

                    case ParamId.RALMEDEX_APO_CLARITY:
                        bSuccess = GetUTSControl("SS3D-DC Level", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }
                       break;

                    // The five GEQ slots hold the 100 Hz, 300 Hz, 1 kHz, 3 kHz and 10 kHz band
                    // gains in that order, as raw control values.
                    case ParamId.RALMEDEX_APO_GEQ_0:
                        bSuccess = GetUTSControl("SS3D-GEQ 100Hz Gain", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_1:
                        bSuccess = GetUTSControl("SS3D-GEQ 300Hz Gain", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_2:
                        bSuccess = GetUTSControl("SS3D-GEQ 1kHz Gain", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;

                    case ParamId.RALMEDEX_APO_GEQ_3:
                        bSuccess = GetUTSControl("SS3D-GEQ 3kHz Gain", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_4:
                        bSuccess = GetUTSControl("SS3D-GEQ 10kHz Gain", out nVal);

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_ENABLE:
                        if (bWin81 == true)
                        {
                            if (bIntelGui == true)
                            {
                                bSuccess = GetUTSControl("SS3D-GEQ Enable", out nVal);
                            }
                            else
                            {
                                bSuccess = GetUTSControl("MFX:SS3D-GEQ Enable", out nVal);
                            }
                        }
                        else
                        {
                            bSuccess = GetUTSControl("SS3D-GEQ Enable", out nVal);
                        }

                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;

                    // A missing mode gives "", which maps to _eCount.
                    case ParamId.RALMEDEX_APO_OPERATION_MODE:
                        apoParams[(int)eParam] = (int)GetOpModeNumfromStr(GetOpModeStr(apoCurrentOperatingMode));
                        break;

                    // Both slots read the same control of the current mode.
                    case ParamId.RALMEDEX_APO_HPEQ_ID:
                    case ParamId.RALMEDEX_APO_HPEQ_ID_ALL_MODES:
                        bSuccess = GetUTSControl("HPX-Headphone EQ Id", out nVal);
                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;
                    case ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES:
                        bSuccess = GetUTSControl("HPX-Process Enable", out nVal);
                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }
                        break;

                    case ParamId.RALMEDEX_APO_DOWNMIX:
                        bSuccess = GetUTSControl("HPX-Downmix", out nVal);
                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }

                        break;
                    case ParamId.RALMEDEX_APO_STEREO_MODE_ID:
                        bSuccess = GetUTSControl("HPX-Stereo Mode", out nVal);
                        if (bSuccess)
                        {
                            apoParams[(int)eParam] = nVal;
                        }
                        break;
                    // Like DEFAULT above, this slot reads as 0 after every refresh.
                    case ParamId.RALMEDEX_APO_ADVLEVEL_DEFUALT:
                        apoParams[(int)eParam] = 0;
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Compares the cached bass, definition and clarity slots with the factory values stored by
        /// SetApoRegistryKey (0 when absent) and does nothing when all three match. Otherwise
        /// SetDefaults runs and, when a mode exists, the volume, bass boost and GEQ slots are
        /// pushed through Set. The comparison uses the cache, so the slots should be refreshed
        /// first.
        /// </summary>
        public void SetAdvLevelDefaults()
        {
            bool bSet = true;
            // Check if current setting is factory default
            int bass, treble, voice, bassFactory, trebleFactory, voiceFactory;

            bassFactory = GetAdvanceLevelsFactoryValuebyControlName("Bass");
            trebleFactory = GetAdvanceLevelsFactoryValuebyControlName("Treble");
            voiceFactory = GetAdvanceLevelsFactoryValuebyControlName("Voice");

            bass = (int)apoParams[(int)ParamId.RALMEDEX_APO_BASS];
            treble = (int)apoParams[(int)ParamId.RALMEDEX_APO_DEFINITION];
            voice = (int)apoParams[(int)ParamId.RALMEDEX_APO_CLARITY];

            if (bass == bassFactory && treble == trebleFactory && voice == voiceFactory)
            {
                bSet = false;
            }

            if (!bSet)
            {
                // is already factory default.
                return;
            }
            SetDefaults();

            // activate eq filters.
            if (apoCurrentOperatingMode == null)
                return;

            // Pushes the values now in apoParams into the mode in this order; each Set call runs
            // regardless of the result of the others.
            Set(ParamId.RALMEDEX_APO_EFFECT_VOL, apoParams[(int)ParamId.RALMEDEX_APO_EFFECT_VOL], true);
            Set(ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST, apoParams[(int)ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST], true);
            Set(ParamId.RALMEDEX_APO_GEQ_ENABLE, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_ENABLE], true);
            Set(ParamId.RALMEDEX_APO_GEQ_0, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_0], true);
            Set(ParamId.RALMEDEX_APO_GEQ_1, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_1], true);
            Set(ParamId.RALMEDEX_APO_GEQ_2, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_2], true);
            Set(ParamId.RALMEDEX_APO_GEQ_3, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_3], true);
            Set(ParamId.RALMEDEX_APO_GEQ_4, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_4], true);
        }

        /// <summary>
        /// Maps an out type to its speaker suffix; otCount gives "".
        /// </summary>
        public string GetOutTypeStrfromNum(OutType out_type_num)
        {
            string strOpType = "";

            switch (out_type_num)
            {
                case OutType.otInternal:
                    strOpType = "UAPO3-Internal Stereo";
                    break;

                case OutType.otHeadphone:
                    strOpType = "UAPO3-Headphone";
                    break;

                case OutType.otExternal:
                    strOpType = "UAPO3-External Stereo";
                    break;
                case OutType.otDockingStation:
                    strOpType = "UAPO3-Docking Station";
                    break;
            }
            return strOpType;
        }

        /// <summary>
        /// Returns bare mode names without the "ApoOpMode:" prefix or the speaker part. The
        /// communications mode is plural here, and _eCount gives "".
        /// </summary>
        public string GetOpModeStrfromNum(OperatingMode op_mode_num)
        {
            string opMode = "";

            switch (op_mode_num)
            {

                case OperatingMode._eHPXOff:
                    opMode = "UAPO3-HPX Off";
                    break;
                case OperatingMode._eOff:
                    opMode = "UAPO3-Off";
                    break;
                case OperatingMode._eBasic:
                    opMode = "UAPO3-Baseline";
                    break;
                case OperatingMode._eSurround:
                    opMode = "UAPO3-Surround";
                    break;

                case OperatingMode._eThreeDee:
                    opMode = "UAPO3-3D";
                    break;

                case OperatingMode._eContentModeEntertainment:
                    opMode = "UAPO3-Entertainment";
                    break;

                case OperatingMode._eContentModeGames:
                    opMode = "UAPO3-Game";
                    break;

                case OperatingMode._eContentModeSports:
                    opMode = "UAPO3-Sports";
                    break;

                case OperatingMode._eContentModeCommunication:
                    opMode = "UAPO3-Communications";
                    break;
            }

            return opMode;

        }
        /// <summary>
        /// Every test runs, and a later match overrides an earlier one; "&gt; 0" requires the
        /// marker to appear after the start. Example: "ApoOpMode:UAPO3-HPX Off/UAPO3-Headphone"
        /// gives _eHPXOff, while a bare "UAPO3-3D" finds its marker at 0 and gives _eCount.
        /// "UAPO3-Sport" and "UAPO3-Communication" also match the longer names.
        /// </summary>
        public OperatingMode GetOpModeNumfromStr(string op_mode_str)
        {
            OperatingMode op_mode = OperatingMode._eCount;

            if (op_mode_str.IndexOf("UAPO3-Surround") > 0)
            {
                op_mode = OperatingMode._eSurround;
            }

            if (op_mode_str.IndexOf("UAPO3-3D") > 0)
            {
                op_mode = OperatingMode._eThreeDee;
            }

            if (op_mode_str.IndexOf("UAPO3-Baseline") > 0)
            {
                op_mode = OperatingMode._eBasic;
            }

            if (op_mode_str.IndexOf("UAPO3-Entertainment") > 0)
            {
                op_mode = OperatingMode._eContentModeEntertainment;
            }

            if (op_mode_str.IndexOf("UAPO3-Game") > 0)
            {
                op_mode = OperatingMode._eContentModeGames;
            }

            if (op_mode_str.IndexOf("UAPO3-Sport") > 0)
            {
                op_mode = OperatingMode._eContentModeSports;
            }

            if (op_mode_str.IndexOf("UAPO3-Communication") > 0)
            {
                op_mode = OperatingMode._eContentModeCommunication;
            }

            if (op_mode_str.IndexOf("UAPO3-Off") > 0)
            {
                op_mode = OperatingMode._eOff;
            }

            if (op_mode_str.IndexOf("UAPO3-HPX Off") > 0)
            {
                op_mode = OperatingMode._eHPXOff;
            }

            return op_mode;
        }


        /// <summary>
        /// A null mode gives "", so callers can run IndexOf on the result without a null check.
        /// </summary>
        public string GetOpModeStr(MelveVel.SRSOperatingMode OperationMode)
        {
            string strOpMode = "";
            if (OperationMode != null)
            {
                strOpMode = OperationMode.Name;
            }

            return strOpMode;
        }
        public string GetOpMode()
        {
            string opMode="";
            if (apoCurrentOperatingMode != null)
            {
                opMode = apoCurrentOperatingMode.Name;
            }
            return opMode;
        }
        /*
         * Given the SRSOperatingMode instance 'operatingMode' set the value of the parameter referred to by
         * 'uts' to value 'n'. Return true if successful.
         */
        static bool SetOperatingModeValue(MelveVel.SRSOperatingMode op_mode, string uts, long n)
        {
            bool bSuccess = false;

            if (op_mode != null)
            {
                // The direct cast throws InvalidCastException when the enumerator lacks the second
                // interface. Only the name lookup below is guarded, so such an exception reaches
                // the caller.
                SRSAPOControlEnumerator controlEnum = op_mode[SRSAPOControlType.kSRSAPO_Cont_Public];
                ISRSAPOControlEnumerator2 controlEnum2 = (ISRSAPOControlEnumerator2)controlEnum;
                if (controlEnum2 != null)
                {
                    SRSAPOCOMControl control;
                    try
                    {
                        control = controlEnum2.GetControlFromName(uts);
                    }
                    catch (Exception)
                    {
                        return bSuccess;
                    }
                    if (control != null)
                    {
                        // The long is cast to int; in the default unchecked context values beyond
                        // the int range wrap, so 4294967301 becomes 5.
                        control.Value = (int)n;
                        bSuccess = true;
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Writes only to the current mode; false when there is no mode or no control of that name.
        /// </summary>
        public bool SetUTSControl(string uts, long n)
        {
            return SetOperatingModeValue(apoCurrentOperatingMode, uts, n);
        }

        /// <summary>
        /// "SS3D" counts as installed when a mode name holds Baseline, Surround or 3D together with
        /// speakerType; "HPX" counts when it holds Entertainment, Game or Sports together with
        /// speakerType. Other tech names, and any exception such as a failed cast, give false.
        /// Example: "ApoOpMode:UAPO3-Game/UAPO3-Headphone" with "HPX" and "UAPO3-Headphone" gives
        /// true.
        /// </summary>
        public bool IsTechInstalledOnEndPoint(SRSCOMEndpointInfo Endpoint, string sTechName, string speakerType)
        {
            bool bInstalled = false;
            try
            {
                ISRSEndpointInfo InterfaceEndpoint = (ISRSEndpointInfo)Endpoint;

                SRSAPOConfigEnumerator config_enum = InterfaceEndpoint.config_enum;
                SRSAPOConfigProperty prop = config_enum["Product Name"];
                string productName = prop.Value;

                SRSAPOOpModeEnumerator modeEnum = InterfaceEndpoint.GetOpModeEnumerator();
                for (SRSOperatingMode mode = modeEnum.Next(); mode != null; mode = modeEnum.Next())
                {
                    string strModeName = mode.Name;

                    if (sTechName.Equals("SS3D"))
                    {
                        if ((strModeName.Contains("UAPO3-Baseline") == false && strModeName.Contains("UAPO3-Surround") == false && strModeName.Contains("UAPO3-3D") == false) || strModeName.Contains(speakerType) == false)
                            continue;

                        bInstalled = true;
                        break;
                    }
                    else if (sTechName.Equals("HPX"))
                    {
                        if (strModeName.Contains("UAPO3-Entertainment") == true || strModeName.Contains("UAPO3-Game") == true ||
                            strModeName.Contains("UAPO3-Sports") == true)
                        {
                            if (strModeName.Contains(speakerType) == true)
                            {
                                bInstalled = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return bInstalled;
        }

        public bool SetUTSControlForAllOpModes(string uts, long value)
        {
            string speakerUapoStr;
            bool bSuccess = false;
            // Headphones use the literal "UAPO3-Headphone" rather than HeadphoneString; unknown
            // types fall back to internal stereo.
            if (iDeviceType == (int)DeviceType.kHeadphones)
            {
                speakerUapoStr = "UAPO3-Headphone";
            }
            else if (iDeviceType == (int)DeviceType.kExternalSpeaker)
            {
                speakerUapoStr = "UAPO3-External Stereo";
            }
            else if (iDeviceType == (int)DeviceType.kDockingStation)
            {
                speakerUapoStr = "UAPO3-Docking Station";
            }
            else
            {
                speakerUapoStr = "UAPO3-Internal Stereo";
            }

            // Writes the control into each content mode (Entertainment, Music, Game, Sports,
            // Communications) of the current speaker type. Returns true if at least one write
            // happened. An exception stops the walk but keeps the result gathered so far.
            try
            {
                SRSAPOOpModeEnumerator modeEnum = apoEndpoint.GetOpModeEnumerator();
                SRSOperatingMode mode = modeEnum.Next();
                while (mode != null)
                {
                    string strModeType = mode.Name;

                    if (CheckName(strModeType, speakerUapoStr, "UAPO3-Entertainment") || CheckName(strModeType, speakerUapoStr, "UAPO3-Music") || CheckName(strModeType, speakerUapoStr, "UAPO3-Game")
                        || CheckName(strModeType, speakerUapoStr, "UAPO3-Sports") || CheckName(strModeType, speakerUapoStr, "UAPO3-Communications") 
                        )
                    {
                        SRSAPOControlEnumerator controlEnum = mode[SRSAPOControlType.kSRSAPO_Cont_Public];
                        ISRSAPOControlEnumerator2 controlEnum2 = (ISRSAPOControlEnumerator2)controlEnum;
                        if (controlEnum2 != null)
                        {
                            SRSAPOCOMControl control = controlEnum2.GetControlFromName(uts);
                            if (control != null)
                            {
                                control.Value = (int)value;
                                bSuccess = true;
                            }
                        }
                    }

                    mode = modeEnum.Next();
                }
            }
            catch (Exception)
            {
            }

            return bSuccess;
        }


        /// <summary>
        /// Same walk as SetUTSControlForAllOpModes, but over the 3D, Surround and Baseline modes,
        /// and with no result reported.
        /// </summary>
        public void SetUTSControlForSameSpeakerType(string uts, long value)
        {

            string speakerUapoStr;
            if (iDeviceType == (int)DeviceType.kHeadphones)
            {
                speakerUapoStr = "UAPO3-Headphone";
            }
            else if (iDeviceType == (int)DeviceType.kExternalSpeaker)
            {
                speakerUapoStr = "UAPO3-External Stereo";
            }
            else if (iDeviceType == (int)DeviceType.kDockingStation)
            {
                speakerUapoStr = "UAPO3-Docking Station";
            }
            else
            {
                speakerUapoStr = "UAPO3-Internal Stereo";
            }

            try
            {
                SRSAPOOpModeEnumerator modeEnum = apoEndpoint.GetOpModeEnumerator();
                SRSOperatingMode mode = modeEnum.Next();
                while (mode != null)
                {
                    string strModeType = mode.Name;

                    if (CheckName(strModeType, speakerUapoStr, "UAPO3-3D") || CheckName(strModeType, speakerUapoStr, "UAPO3-Surround") || CheckName(strModeType, speakerUapoStr, "UAPO3-Baseline"))
                    {
                        SRSAPOControlEnumerator controlEnum = mode[SRSAPOControlType.kSRSAPO_Cont_Public];
                        ISRSAPOControlEnumerator2 controlEnum2 = (ISRSAPOControlEnumerator2)controlEnum;
                        if (controlEnum2 != null)
                        {
                            SRSAPOCOMControl control = controlEnum2.GetControlFromName(uts);
                            if (control != null)
                            {
                                control.Value = (int)value;
                            }
                        }
                    }

                    mode = modeEnum.Next();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the control into every mode of the endpoint regardless of speaker type. Modes
        /// without the control are skipped, and an exception silently stops the walk.
        /// </summary>
        public void SetGlobalDSPEnable(string uts, long value) 
        {

            try {
                SRSAPOOpModeEnumerator modeEnum = apoEndpoint.GetOpModeEnumerator();
                SRSOperatingMode mode = modeEnum.Next();

                while (mode != null)
                {
                    SRSAPOControlEnumerator controlEnum = mode[SRSAPOControlType.kSRSAPO_Cont_Public];
                    ISRSAPOControlEnumerator2 controlEnum2 = (ISRSAPOControlEnumerator2) controlEnum;
                    if(controlEnum2 != null) {
                        SRSAPOCOMControl control = controlEnum2.GetControlFromName(uts);
                        if(control != null) {
                            control.Value = (int) value;
                        }
                    }
                    mode = modeEnum.Next();
                }
            } catch(Exception) {
            }
        }

        /*
         * Read out the value of the string UTS control from the current operating mode's public control list into 'str'.  Return true if successful.
         */       
        public bool GetStrUTSControl(string uts, out string str)
        {
            // str is "" whenever the read fails, so callers can use it without checking the
            // result.
            str = "";
            if (apoCurrentOperatingMode == null)
                return false;

            bool bSuccess = false;

            SRSAPOControlEnumerator controlEnum = apoCurrentOperatingMode[SRSAPOControlType.kSRSAPO_Cont_Public];
            ISRSAPOControlEnumerator2 controlEnum2 = (ISRSAPOControlEnumerator2)controlEnum;
            if( controlEnum2 != null ) {
                SRSAPOCOMControl control;
                try
                {
                    control = controlEnum2.GetControlFromName(uts);
                }
                catch (Exception)
                {
                    return bSuccess;
                }
                if (control != null)
                {
                    // String values come through the second control interface; a failed cast here
                    // is not caught.
                    ISRSAPOControl2 control2 = (ISRSAPOControl2)control;
                    str = control2.StrValue;
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        /*
         * Read out the value of the parameter with the control name 'uts' from the current operating mode's public control list into 'n'.
         * Return true if successful. Note that all parameters are 'long's in the SRS UTS schema.
         */
        public bool GetUTSControl(string uts, out long n)
        {
            // n is 0 on every failure path; a control that is found gives its int value widened to
            // long.
            n = 0;
            if (apoCurrentOperatingMode == null)
                return false;
            bool bSuccess = false;

            SRSAPOControlEnumerator controlEnum = apoCurrentOperatingMode[SRSAPOControlType.kSRSAPO_Cont_Public];
            ISRSAPOControlEnumerator2 controlEnum2 = (ISRSAPOControlEnumerator2)controlEnum;
            if (controlEnum2 != null)
            {
                SRSAPOCOMControl control;
                try
                {
                    control = controlEnum2.GetControlFromName(uts);
                }
                catch (Exception)
                {
                    return bSuccess;
                }
                if (control != null)
                {
                    n = control.Value;
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Guarded on the current mode, but the value comes from the endpoint configuration, not
        /// from the mode.
        /// </summary>
        public bool GetUTSProperty(out string value)
        {
            if (apoCurrentOperatingMode == null)
            {
                value = "";
                return false;
            }
            SRSAPOConfigEnumerator config_enum = apoEndpoint.config_enum;
            SRSAPOConfigProperty prop = config_enum["Product Name"];
            value = prop.Value;

            return true;
        }
        #endregion

        #region Command Handlers
        /// <summary>
        /// Get commands report true whenever no exception escapes, regardless of Get's own result;
        /// put commands return Set's result. Any exception, including one from an unallocated
        /// apoParams, gives false, as does apoNumCommands.
        /// </summary>
        public bool apoCommand(ApoCommand iCommand, int iValue)
        {
            bool bSuccess = false;

            try
            {
                switch (iCommand)
                {
                    case ApoCommand.apoGetParams:
                        apoPullValues();
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetEnable:
                        Get(ParamId.RALMEDEX_APO_POWER, apoParams[(int)ParamId.RALMEDEX_APO_POWER]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetOpMode:
                        Get(ParamId.RALMEDEX_APO_OPERATION_MODE, apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetBass:
                        Get(ParamId.RALMEDEX_APO_BASS, apoParams[(int)ParamId.RALMEDEX_APO_BASS]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetClarity:
                        Get(ParamId.RALMEDEX_APO_CLARITY, apoParams[(int)ParamId.RALMEDEX_APO_CLARITY]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetDefinition:
                        Get(ParamId.RALMEDEX_APO_DEFINITION, apoParams[(int)ParamId.RALMEDEX_APO_DEFINITION]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetTruVolume:
                        Get(ParamId.RALMEDEX_APO_EFFECT_VOL, apoParams[(int)ParamId.RALMEDEX_APO_EFFECT_VOL]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetBassBoost:
                        Get(ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST, apoParams[(int)ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetGeq1:
                        Get(ParamId.RALMEDEX_APO_GEQ_0, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_0]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetGeq2:
                        Get(ParamId.RALMEDEX_APO_GEQ_1, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_1]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetGeq3:
                        Get(ParamId.RALMEDEX_APO_GEQ_2, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_2]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetGeq4:
                        Get(ParamId.RALMEDEX_APO_GEQ_3, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_3]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetGeq5:
                        Get(ParamId.RALMEDEX_APO_GEQ_4, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_4]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetHpEq:
                        Get(ParamId.RALMEDEX_APO_HPEQ_ID, apoParams[(int)ParamId.RALMEDEX_APO_HPEQ_ID]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetHpxOnOff:
                        Get(ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES, apoParams[(int)ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetStereoMode:
                        Get(ParamId.RALMEDEX_APO_STEREO_MODE_ID, apoParams[(int)ParamId.RALMEDEX_APO_STEREO_MODE_ID]);
                        bSuccess = true;
                        break;

                    case ApoCommand.apoGetDownmix:
                        Get(ParamId.RALMEDEX_APO_DOWNMIX, apoParams[(int)ParamId.RALMEDEX_APO_DOWNMIX]);
                        bSuccess = true;
                        break;

                    // The raw value goes to Set unchanged; 0 and 1 are the values Get itself
                    // stores in this slot.
                    case ApoCommand.apoPutEnable:
                        bSuccess = Set(ParamId.RALMEDEX_APO_POWER, iValue, true);
                        break;

                    case ApoCommand.apoPutSpeakerType:
                        // iDeviceType must be assigned before SetApoModeFromRegistryKey, because
                        // that method reads SpeakerString and picks its default from iDeviceType.
                        // A value that is no DeviceType only changes iDeviceType and the stored
                        // mode, and returns false.
                        iDeviceType = iValue;
                        SetApoModeFromRegistryKey();
                        // Only the four DeviceType values reach Set. By this point the mode number
                        // chosen by SetApoModeFromRegistryKey is already in the cache.
                        switch (iValue)
                        {
                            case (int)DeviceType.kInternalSpeaker:
                                bSuccess = Set(ParamId.RALMEDEX_APO_OUT_TYPE, (int)DeviceType.kInternalSpeaker, true);
                                break;

                            case (int)DeviceType.kHeadphones:
                                bSuccess = Set(ParamId.RALMEDEX_APO_OUT_TYPE, (int)DeviceType.kHeadphones, true);
                                break;

                            case (int)DeviceType.kExternalSpeaker:
                                bSuccess = Set(ParamId.RALMEDEX_APO_OUT_TYPE, (int)DeviceType.kExternalSpeaker, true);
                                break;

                            case (int)DeviceType.kDockingStation:
                                bSuccess = Set(ParamId.RALMEDEX_APO_OUT_TYPE, (int)DeviceType.kDockingStation, true);
                                break;
                        }
                        break;

                    case ApoCommand.apoPutTruVolume:
                        bSuccess = Set(ParamId.RALMEDEX_APO_EFFECT_VOL, iValue, true);
                        break;

                    case ApoCommand.apoPutBassBoost:
                        bSuccess = Set(ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST, iValue, true);
                        break;

                    case ApoCommand.apoPutGeqEnable:
                        bSuccess = Set(ParamId.RALMEDEX_APO_GEQ_ENABLE, iValue, true);
                        break;

                    case ApoCommand.apoPutBass:
                        bSuccess = Set(ParamId.RALMEDEX_APO_BASS, iValue, true);
                        break;

                    case ApoCommand.apoPutClarity:
                        bSuccess = Set(ParamId.RALMEDEX_APO_CLARITY, iValue, true);
                        break;

                    case ApoCommand.apoPutDefinition:
                        bSuccess = Set(ParamId.RALMEDEX_APO_DEFINITION, iValue, true);
                        break;

                    case ApoCommand.apoPutGeq1:
                        bSuccess = Set(ParamId.RALMEDEX_APO_GEQ_0, iValue, true);
                        break;

                    case ApoCommand.apoPutGeq2:
                        bSuccess = Set(ParamId.RALMEDEX_APO_GEQ_1, iValue, true);
                        break;

                    case ApoCommand.apoPutGeq3:
                        bSuccess = Set(ParamId.RALMEDEX_APO_GEQ_2, iValue, true);
                        break;

                    case ApoCommand.apoPutGeq4:
                        bSuccess = Set(ParamId.RALMEDEX_APO_GEQ_3, iValue, true);
                        break;

                    case ApoCommand.apoPutGeq5:
                        bSuccess = Set(ParamId.RALMEDEX_APO_GEQ_4, iValue, true);
                        break;

                    case ApoCommand.apoPutOperationMode:
                        bSuccess = Set(ParamId.RALMEDEX_APO_OPERATION_MODE, iValue, true);
                        break;

                    case ApoCommand.apoPutHpEq:
                        bSuccess = Set(ParamId.RALMEDEX_APO_HPEQ_ID, iValue, true);
                        break;

                    case ApoCommand.apoPutHpEqAllModes:
                        bSuccess = Set(ParamId.RALMEDEX_APO_HPEQ_ID_ALL_MODES, iValue, true);
                        break;

                    case ApoCommand.apoPutHpxOnOffAllModes:
                        bSuccess = Set(ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES, iValue, true);
                        break;

                    case ApoCommand.apoPutStereoMode:
                        bSuccess = Set(ParamId.RALMEDEX_APO_STEREO_MODE_ID, iValue, true);
                        break;

                    case ApoCommand.apoPutDownmix:
                        bSuccess = Set(ParamId.RALMEDEX_APO_DOWNMIX, iValue, true);
                        break;

                    case ApoCommand.apoPutDefault:
                        bSuccess = Set(ParamId.RALMEDEX_APO_DEFAULT, iValue, true);
                        break;

                    case ApoCommand.apoPutAdvLevelsDefault:
                        bSuccess = Set(ParamId.RALMEDEX_APO_ADVLEVEL_DEFUALT, iValue, true);
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return bSuccess;
        }
        #endregion

        #region Command Registry
        

        /// <summary>
        /// A missing key gives true. A key without an "EnableEQ" value gives the 0 default and
        /// false, and only 1 counts as true. A non-DWORD value fails the int cast, and that
        /// exception is not caught here.
        /// </summary>
        public bool IsGEQEnable()
        {
            bool bGEQ = true;
            using (RegistryKey ralmedexRegKey = Registry.LocalMachine.OpenSubKey(@"Software\RALMEDEX\RALMEDEX Studio Sound"))
            {
                if (ralmedexRegKey != null)
                {
                    object oKeyGEQ = ralmedexRegKey.GetValue("EnableEQ", 0);
                    if (oKeyGEQ != null)
                    {
                        int nKeyGEQ = (int)oKeyGEQ;
                        bGEQ = (nKeyGEQ == 1);
                    }

                }
            }
            return bGEQ;
        }

        /// <summary>
        /// Returns at once, so a change of default device does not re-select apoEndpoint; selection
        /// happens only in apoInit.
        /// </summary>
        public void DefaultDeviceChanged(string device_id)
        {
            return;
        }

        public void OnSpeakerConfigurationChanged(bool IsStereo, string device_id)
        {
            return;
        }

        public void DeviceStateChanged(string device_id, EndpointDeviceState dwNewState) { }


        /// <summary>
        /// Starts from the endpoint's HeadsetConnected flag. For the first vendor ID, a string
        /// value "HP" under that vendor's key decides, with "1" meaning connected. For the second
        /// vendor ID, a DWORD under the application's APO key decides, with DEVICE_CONNECTED_STATUS
        /// meaning connected. InvalidCastException, from the endpoint cast or a non-int value,
        /// gives null; other exceptions reach the caller.
        /// </summary>
        public Nullable<bool> IsHeadsetConnected()
        {
            Nullable<bool> bHeadsetConnected;
            try {
                ISRSEndpointInfo4 InfoEndpoint = (ISRSEndpointInfo4)apoEndpoint;

                bHeadsetConnected = (InfoEndpoint.HeadsetConnected != 0);

                // Both vendor checks run one after the other, so when both match, the second one's
                // answer wins.
                if(audioSupport.IsVendorID(InfoEndpoint.RegistryPath,"VEN_111D"))
                {
                    using (RegistryKey idtRegKey = Registry.LocalMachine.OpenSubKey(@"Software\IDT\State"))
                    {
                        if (idtRegKey != null)
                        {
                            object oHP = idtRegKey.GetValue("HP");
                            if (oHP != null)
                            {
                                string sHP = oHP.ToString();
                                // Any other text, "0" or "true" alike, means disconnected.
                                bHeadsetConnected = (0 == sHP.CompareTo("1"));
                            }

                        }
                    }
                }
                if(audioSupport.IsVendorID(InfoEndpoint.RegistryPath,"VEN_14F1"))
                {
                    using (RegistryKey ralmedexRegKey = Registry.LocalMachine.OpenSubKey(@"Software\NORRELIX Labs\APO"))
                    {
                        if (ralmedexRegKey != null)
                        {
                            // use a registry key APO writes
                            object oHP = ralmedexRegKey.GetValue("{66E88EA2-A239-4E1F-82FF-2F45359AEC94},9");
                            if (oHP != null)
                            {
                                int nHP = (int)oHP;
                                // Only 2 counts as connected; 0 or any other integer means
                                // disconnected.
                                bHeadsetConnected = (nHP == DEVICE_CONNECTED_STATUS);
                            }

                        }
                    }
                }
            }
            catch (InvalidCastException) {
                bHeadsetConnected = null;
            }
            return bHeadsetConnected;

        }

        public void DeviceAdded(string device_id) { }

        /// <summary>
        /// Pulls every parameter only after the put succeeded. A rejected speaker type still leaves
        /// the new iDeviceType and the stored mode slot behind, but keeps the rest of the old
        /// cache.
        /// </summary>
        public void DispatchSpeakerChange(int speaker_change)
        {
            if (apoCommand(ApoCommand.apoPutSpeakerType, speaker_change))
            {
                apoPullValues();
            }
        }

        /// <summary>
        /// Speakers map to the internal speaker, headset to the external speaker and headphone to
        /// headphones. kSpeakers ignores bIsStudioSoundInstalled, unlike InitApoModeforEndpoint.
        /// Other form factors change nothing.
        /// </summary>
        public void SpeakerTypeChangedInRegistry(string reg_path, FormFactor new_form_factor)
        {
            int new_speaker_type = -1;

            switch (new_form_factor)
            {
                case FormFactor.kSpeakers:
                    new_speaker_type = (int)DeviceType.kInternalSpeaker;
                    break;

                case FormFactor.kHEADSET:
                    new_speaker_type = (int)DeviceType.kExternalSpeaker;
                    break;

                case FormFactor.kHeadphone:
                    new_speaker_type = (int)DeviceType.kHeadphones;
                    break;
            }

            if (new_speaker_type != -1)
            {
                DispatchSpeakerChange(new_speaker_type);
            }

            return;
        }
        #endregion

        /// <summary>
        /// The value name joins registry path, speaker string and control name with no separator,
        /// for example "&lt;path&gt;InternalBass". A missing value gives 0, and a non-int value
        /// throws in the cast, which is caught and also gives 0.
        /// </summary>
        public int GetAdvanceLevelsFactoryValuebyControlName(string controlname)
        {
            int value = 0;

            try
            {
                using (RegistryKey appKey = GetAppRegKey(false))
                {
                    if (appKey != null)
                    {
                        string path = apoEndpoint.RegistryPath + SpeakerString + controlname;
                        value = (int)appKey.GetValue(path, value);

                    }
                }
            }
            catch (Exception)
            { }

            return value;
        }

        /// <summary>
        /// Finds the first mode whose name contains both the speaker suffix and the full current
        /// mode name, sets its APOEnable, makes it current and records bEnable. If nothing matches,
        /// neither the mode nor bAPOEnabled changes.
        /// </summary>
        public void ToggleApoOnOff(bool bEnable)
        {
            if (apoEndpoint == null)
                return;

            try
            {
                string uapoStrStereo = SpeakerUAPOString;
                string uapoStr;
                // With no current mode this is "", and CheckName then accepts the first mode
                // carrying the speaker suffix.
                string currentSelection = GetOpModeStr(apoCurrentOperatingMode);

                SRSAPOOpModeEnumerator modeEnum = apoEndpoint.GetOpModeEnumerator();
                SRSOperatingMode mode = modeEnum.Next();
                while (mode != null)
                {
                    uapoStr = mode.Name;
                    if (CheckName(uapoStr, uapoStrStereo, currentSelection))
                    {
                        mode.APOEnable = (bEnable == true) ? 1 : 0;
                        apoCurrentOperatingMode = mode;
                        bAPOEnabled = bEnable;
                        break;
                    }
                    mode = modeEnum.Next();
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Reads the per-endpoint value "&lt;SpeakerString&gt;.&lt;registry path&gt;" that
        /// SetApoRegistryKey writes. A missing value gives the full default mode name for
        /// iDeviceType; the docking station is fixed to Baseline, and an unknown type gives "".
        /// </summary>
        public string GetApoModeFromRegystryKey()
        {
            string keyVal = "";
            string valLoc = "";
            object oKeyVal = null;

            valLoc = this.SpeakerString;

            try
            {
                using (RegistryKey appKey = GetAppRegKey(false))
                {
                    if (appKey != null)
                    {
                        string sKeyValLoc = valLoc + "." + apoEndpoint.RegistryPath;
                        try
                        {
                            // If this read throws, oKeyVal stays null, so the Equals call below
                            // throws into the outer catch and the result is "".
                            oKeyVal = appKey.GetValue(sKeyValLoc, 0);
                        }
                        catch (Exception)
                        {
                        }

                        if (oKeyVal.Equals(0))
                        {
                            switch (iDeviceType)
                            {
                                case ((int)DeviceType.kInternalSpeaker):
                                    keyVal = "ApoOpMode:" + DefaultInternal + "/UAPO3-Internal Stereo";
                                    break;

                                case ((int)DeviceType.kHeadphones):
                                    keyVal = "ApoOpMode:" + DefaultExternal1 + "/" + HeadphoneString;
                                    break;

                                case ((int)DeviceType.kExternalSpeaker):
                                    keyVal = "ApoOpMode:" + DefaultExternal2 + "/UAPO3-External Stereo";
                                    break;
                                case (int)DeviceType.kDockingStation:
                                    keyVal = "ApoOpMode:UAPO3-Baseline/UAPO3-Docking Station";
                                    break;
                            }
                        }
                        else
                        {
                            keyVal = oKeyVal.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return keyVal;

        }

        /// <summary>
        /// Negative arguments mean "leave unchanged"; the others are stored as DWORDs named
        /// "&lt;kind&gt;LastMode.&lt;registry path&gt;".
        /// </summary>
        public void SetLastModeRegistryKey(int InternalVal,int ExternalVal,int HpVal)
        {
            string valLocInternal = "InternalLastMode." + apoEndpoint.RegistryPath;
            string valLocExternal = "ExternalLastMode." + apoEndpoint.RegistryPath;
            string valLocHeadphone = "HeadphoneLastMode." + apoEndpoint.RegistryPath;

            try
            {
                using (RegistryKey appKey = GetAppRegKey(true))
                {
                    if (appKey != null)
                    {
                        if (InternalVal >= 0)
                        {
                            appKey.SetValue(valLocInternal, InternalVal);
                        }

                        if (ExternalVal >= 0)
                        {
                            appKey.SetValue(valLocExternal, ExternalVal);
                        }

                        if (HpVal >= 0)
                        {
                            appKey.SetValue(valLocHeadphone, HpVal);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Opens the key writable, so it may create it. Missing values read as -1. A non-int value
        /// makes its cast throw, which leaves that argument and the ones after it unchanged while
        /// earlier ones are already assigned.
        /// </summary>
        public void GetLastModeRegistryKey(ref int InternalVal, ref int ExternalVal, ref int HeadphoneVal)
        {
            string valLocInternal = "InternalLastMode." + apoEndpoint.RegistryPath;
            string valLocExternal = "ExternalLastMode." + apoEndpoint.RegistryPath;
            string valLocHeadphone = "HeadphoneLastMode." + apoEndpoint.RegistryPath;

            try
            {
                using (RegistryKey appKey = GetAppRegKey(true))
                {
                    if (appKey != null)
                    {
                        object oInternal = appKey.GetValue(valLocInternal, -1);
                        object oExternal = appKey.GetValue(valLocExternal, -1);
                        object oHeadphone = appKey.GetValue(valLocHeadphone, -1);

                        InternalVal = (int)oInternal;
                        ExternalVal = (int)oExternal;
                        HeadphoneVal = (int)oHeadphone;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stored as a DWORD under the application key; Get reads it back for headphone power when
        /// only "SS3D" is installed.
        /// </summary>
        public void SetSS3DHeadphonePowerStatus(int value)
        {
            try
            {
                using (RegistryKey appKey = GetAppRegKey(true))
                {
                    if (appKey != null)
                    {
                        appKey.SetValue("SS3DHeadphonePowerStatus", value);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The result is 1 unless a non-negative integer is stored; a non-int value throws in the
        /// cast, which is caught, so the result stays 1.
        /// </summary>
        public void GetSS3DHeadphonePowerStatus(ref int value)
        {
            value = 1;
            try
            {
                using (RegistryKey appKey = GetAppRegKey(true))
                {
                    if (appKey != null)
                    {
                        object oVal = appKey.GetValue("SS3DHeadphonePowerStatus", -1);
                        if (oVal != null)
                        {
                            int nVal = (int)oVal;
                            if (nVal >= 0)
                            {
                                value = nVal;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes every value whose name lacks the current SpeakerString and whose data contain
        /// "ApoOpMode". That covers other speaker types' selections, and a path-named selection
        /// when the path lacks the speaker string. DWORD values such as last-mode numbers are kept,
        /// since their text has no "ApoOpMode". An empty SpeakerString is contained in every name,
        /// so nothing is deleted then.
        /// </summary>
        public void CleanUpApoGUIRegLocation()
        {
            try
            {
                using (RegistryKey appKey = GetAppRegKey(true))
                {
                    if (appKey != null)
                    {
                        string[] values = appKey.GetValueNames();
                        foreach (string valueName in values)
                        {
                            if (valueName != null)
                            {
                                if (valueName.Contains(SpeakerString) == false)
                                {
                                    object oKeyVal = appKey.GetValue(valueName, 0);
                                    if (!oKeyVal.Equals(0) && oKeyVal.ToString().Contains("ApoOpMode"))
                                    {
                                        appKey.DeleteValue(valueName);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /**
         * Updates the APO GUI registry key. Sets the selected operational mode value given the type of speaker and fx endpoint.
         * The last used op mode is also saved based upon the ep path.
         */
        public void SetApoRegistryKey(string opMode)
        {
            // SpeakerString names the plain registry value, while SpeakerUAPOString supplies the
            // speaker part of the mode name.
            string valLoc = SpeakerString;
            string uapoStr = SpeakerUAPOString;

            // Input without ':' is wrapped into a full name, and so is input with ':' but no '/'.
            // Example: "UAPO3-3D" with iDeviceType kInternalSpeaker becomes
            // "ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo".
            int iColon = opMode.LastIndexOf(':');
            if (iColon != -1)
            {
                int iSlash = opMode.LastIndexOf('/');
                if (iSlash == -1)
                {
                    opMode = "ApoOpMode:" + opMode + "/" + uapoStr;
                }
            }
            else
            {
                opMode = "ApoOpMode:" + opMode + "/" + uapoStr;
            }

            try
            {
                using (RegistryKey appKey = GetAppRegKey(true))
                {
                    if (appKey != null)
                    {
                        // The plain "<SpeakerString>" value is the one SetApoModeFromRegistryKey
                        // reads when a speaker type is put.
                        appKey.SetValue(valLoc, opMode);
                    }
                }
            }
            catch (Exception)
            {
            }

            string sKeyValLoc = "";
            // Per-endpoint value name, read back by GetApoModeFromRegystryKey.
            sKeyValLoc = valLoc + "." + apoEndpoint.RegistryPath;

            string sPathValLoc = "";
            sPathValLoc = apoEndpoint.RegistryPath;

            try
            {
                using (RegistryKey appKey = GetAppRegKey(true))
                {
                    if (appKey != null)
                    {
                        appKey.SetValue(sKeyValLoc, opMode);
                        using (AudioSupport audioSupport = new AudioSupport())
                        {
                            // The value named by the bare registry path is written only for a
                            // headphone form factor and a headphone or external stereo mode;
                            // InitApoModeforEndpoint reads it to choose between those two.
                            FormFactor myFF = audioSupport.GetEndpointFormFactorFromApoEpRegPath(apoEndpoint.RegistryPath);
                            if (myFF == FormFactor.kHeadphone)
                            {
                                if (opMode.Contains("UAPO3-Headphone") || opMode.Contains("UAPO3-External Stereo"))
                                {
                                    appKey.SetValue(sPathValLoc, opMode);
                                }
                            }
                        }
                        // For internal and external speakers, the Bass, Treble and Voice values
                        // are seeded once, while still missing, from the current level controls;
                        // GetAdvanceLevelsFactoryValuebyControlName later reads them as factory
                        // values. A failed control read stores 0.
                        if (iDeviceType == (int)DeviceType.kInternalSpeaker || iDeviceType == (int)DeviceType.kExternalSpeaker)
                        {

                            string BassLoc = apoEndpoint.RegistryPath + SpeakerString + "Bass";
                            string TrebleLoc = apoEndpoint.RegistryPath + SpeakerString + "Treble";
                            string VoiceLoc = apoEndpoint.RegistryPath + SpeakerString + "Voice";
                            long tmpVal = -1;
                            // A non-int value fails this cast, and the outer catch then skips the
                            // remaining seeds.
                            tmpVal = (int)appKey.GetValue(BassLoc, -1);
                            if (tmpVal < 0)
                            {
                                GetUTSControl("SS3D-TBHD Level", out tmpVal);
                                appKey.SetValue(BassLoc, (int)tmpVal);
                            }

                            tmpVal = (int)appKey.GetValue(TrebleLoc, -1);
                            if (tmpVal < 0)
                            {
                                GetUTSControl("SS3D-Definition Level", out tmpVal);
                                appKey.SetValue(TrebleLoc, (int)tmpVal);
                            }

                            tmpVal = (int)appKey.GetValue(VoiceLoc, -1);
                            if (tmpVal < 0)
                            {
                                GetUTSControl("SS3D-DC Level", out tmpVal);
                                appKey.SetValue(VoiceLoc, (int)tmpVal);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /**
         * Reads the selected operational mode value given the type of speaker from the APO GUI registry key
         * and stores the matching operating mode parameter.
         */
        private void SetApoModeFromRegistryKey()
        {
            string opMode = "";
            // Reads the plain "<SpeakerString>" value, not the per-endpoint one, so the last mode
            // stored for this speaker type applies whichever endpoint stored it.
            string valLoc = SpeakerString;
            try
            {
                using (RegistryKey appKey = GetAppRegKey(true))
                {
                    if (appKey != null)
                    {
                        object oKeyVal = appKey.GetValue(valLoc, 0);
                        // A missing value gives the default full name for iDeviceType; an unknown
                        // type leaves opMode "", which ends in _eBasic below.
                        if (oKeyVal.Equals(0))
                        {
                            switch (iDeviceType)
                            {
                                case (int)DeviceType.kInternalSpeaker:
                                    opMode = "ApoOpMode:" + DefaultInternal + "/UAPO3-Internal Stereo";
                                    break;

                                case (int)DeviceType.kHeadphones:
                                    opMode = "ApoOpMode:" + DefaultExternal1 + "/" + HeadphoneString;
                                    break;

                                case (int)DeviceType.kExternalSpeaker:
                                    opMode = "ApoOpMode:" + DefaultExternal2 + "/UAPO3-External Stereo";
                                    break;
                                case (int)DeviceType.kDockingStation:
                                    opMode = "ApoOpMode:UAPO3-Baseline/UAPO3-Docking Station";
                                    break;
                            }
                        }
                        else
                        {
                            opMode = oKeyVal.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Only the cache slot is set. The tests run in order and the first match wins, so a
            // name with several markers takes the earliest one listed. Unlike GetOpModeNumfromStr,
            // no match gives _eBasic rather than _eCount. Example:
            // "ApoOpMode:UAPO3-Game/UAPO3-Headphone" stores _eContentModeGames.
            if (opMode.IndexOf("UAPO3-3D") > 0)
            {
                //Always do 3D
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eThreeDee;
            }
            else if (opMode.IndexOf("UAPO3-Surround") > 0)
            {
                //Always do Surround
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eSurround;
            }
            else if (opMode.IndexOf("UAPO3-Baseline") > 0)
            {
                //Always do Baseline
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eBasic;
            }
            else if (opMode.IndexOf("UAPO3-HPX Off") > 0)
            {
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eHPXOff;
            }
            else if (opMode.IndexOf("UAPO3-Off") > 0)
            {
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eOff;
            }
            else if (opMode.IndexOf("UAPO3-Entertainment") > 0)
            {
                //Always do Entertainment
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eContentModeEntertainment;
            }
            else if (opMode.IndexOf("UAPO3-Game") > 0)
            {
                //Always do Game
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eContentModeGames;
            }
            else if (opMode.IndexOf("UAPO3-Sports") > 0)
            {
                //Always do Sports
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eContentModeSports;
            }
            else if (opMode.IndexOf("UAPO3-Communication") > 0)
            {
                //Always do Communication
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eContentModeCommunication;
            }
            else
            {
                //Always do Baseline
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eBasic;
            }
        }
    };
}
