using System;
using MelveVel;

namespace FenvaZa
{
    public partial class RalmedexApoCtrl
    {
        /// <summary>
        /// The speaker type kept in iDeviceType and in apoParams[RALMEDEX_APO_OUT_TYPE]; 3 is the
        /// docking station.
        /// </summary>
        public enum DeviceType
        {
            kInternalSpeaker,
            kHeadphones,
            kExternalSpeaker,
            kDockingStation
        };

        /// <summary>
        /// Out types as CurrentAPOOutputType reports them, numbered as DeviceType.
        /// </summary>
        public enum APOOutputType
        {
            kInternal,
            kHeadphone,
            kExternal
        };

        /// <summary>
        /// The mirror of Get: writes nVal to what eParam reads, and keeps it in apoParams when the
        /// write succeeded and bUpdateParam is set. SS3D controls are written to the current mode
        /// and the SS3D modes of the same speaker type, the GEQ enable to every mode.
        /// </summary>
        public bool Set(ParamId eParam, long nVal, bool bUpdateParam)
        {
            bool bSuccess = false;
            string uts = null;

            try
            {
                switch (eParam)
                {
                    case ParamId.RALMEDEX_APO_POWER:
                        // Studio Sound without HPX: Get keeps speaker modes enabled, so power is
                        // the Off mode or the last speaker mode; on headphones it is also stored
                        // as SS3DHeadphonePowerStatus.
                        if (bIsStudioSoundInstalled && !bIsHeadphoneXInstalled && iDeviceType != (int)DeviceType.kHeadphones)
                        {
                            bSuccess = SetOpMode(nVal == 0 ? OperatingMode._eOff : GetOpModeNumfromStr(GetOpModeStr(apoPrevSpeakerOperatingMode)));
                        }
                        else
                        {
                            if (bIsStudioSoundInstalled && !bIsHeadphoneXInstalled)
                            {
                                SetSS3DHeadphonePowerStatus((nVal == 0) ? 0 : 1);
                            }
                            ToggleApoOnOff(nVal != 0);
                            bSuccess = (bAPOEnabled == (nVal != 0));
                        }
                        break;

                    case ParamId.RALMEDEX_APO_OUT_TYPE:
                        // apoPutSpeakerType has set iDeviceType and the mode read from the registry.
                        bSuccess = SetOpMode((OperatingMode)apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE]);
                        break;

                    case ParamId.RALMEDEX_APO_OPERATION_MODE:
                        bSuccess = SetOpMode((OperatingMode)nVal);
                        break;

                    case ParamId.RALMEDEX_APO_EFFECT_VOL:
                        uts = (bWin81 == true && bIntelGui == false) ? "MFX:SS3D-TVolHD Enable" : "SS3D-TVolHD Enable";
                        break;

                    case ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST:
                        uts = "SS3D-TBHD Boost Enable";
                        break;

                    case ParamId.RALMEDEX_APO_BASS:
                        uts = "SS3D-TBHD Level";
                        break;

                    case ParamId.RALMEDEX_APO_DEFINITION:
                        uts = "SS3D-Definition Level";
                        break;

                    case ParamId.RALMEDEX_APO_CLARITY:
                        uts = "SS3D-DC Level";
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_0:
                        uts = "SS3D-GEQ 100Hz Gain";
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_1:
                        uts = "SS3D-GEQ 300Hz Gain";
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_2:
                        uts = "SS3D-GEQ 1kHz Gain";
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_3:
                        uts = "SS3D-GEQ 3kHz Gain";
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_4:
                        uts = "SS3D-GEQ 10kHz Gain";
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_ENABLE:
                        uts = (bWin81 == true && bIntelGui == false) ? "MFX:SS3D-GEQ Enable" : "SS3D-GEQ Enable";
                        SetGlobalDSPEnable(uts, nVal);
                        break;

                    case ParamId.RALMEDEX_APO_HPEQ_ID:
                        bSuccess = SetUTSControl("HPX-Headphone EQ Id", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_HPEQ_ID_ALL_MODES:
                        bSuccess = SetUTSControlForAllOpModes("HPX-Headphone EQ Id", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES:
                        bSuccess = SetUTSControlForAllOpModes("HPX-Process Enable", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_STEREO_MODE_ID:
                        bSuccess = SetUTSControl("HPX-Stereo Mode", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_DOWNMIX:
                        bSuccess = SetUTSControl("HPX-Downmix", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_DEFAULT:
                        SetDefaults();
                        bSuccess = true;
                        break;

                    case ParamId.RALMEDEX_APO_ADVLEVEL_DEFUALT:
                        SetAdvLevelDefaults();
                        bSuccess = true;
                        break;
                }

                if (uts != null)
                {
                    bSuccess = SetUTSControl(uts, nVal);
                    if (eParam != ParamId.RALMEDEX_APO_GEQ_ENABLE)
                    {
                        SetUTSControlForSameSpeakerType(uts, nVal);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (bSuccess && bUpdateParam)
            {
                apoParams[(int)eParam] = nVal;
            }
            return bSuccess;
        }

        /// <summary>
        /// Makes "ApoOpMode:&lt;mode&gt;/&lt;SpeakerUAPOString&gt;" the endpoint's mode and saves it
        /// with SetApoRegistryKey. False when the endpoint has no such mode (_eCount never matches).
        /// </summary>
        public bool SetOpMode(OperatingMode op_mode)
        {
            string strOpMode = "ApoOpMode:" + GetOpModeStrfromNum(op_mode) + "/" + SpeakerUAPOString;

            SRSAPOOpModeEnumerator modeEnum = apoEndpoint.GetOpModeEnumerator();
            for (NORRELIXOperatingMode mode = modeEnum.Next(); mode != null; mode = modeEnum.Next())
            {
                if (mode.Name == strOpMode)
                {
                    apoEndpoint.OpMode = mode;
                    apoCurrentOperatingMode = mode;
                    SavePreviousOperationModes();
                    SetApoRegistryKey(strOpMode);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts bass, treble and voice back to the endpoint's factory values, which
        /// SetApoRegistryKey stores on the first save.
        /// </summary>
        public void SetDefaults()
        {
            Set(ParamId.RALMEDEX_APO_BASS, GetAdvanceLevelsFactoryValuebyControlName("Bass"), true);
            Set(ParamId.RALMEDEX_APO_DEFINITION, GetAdvanceLevelsFactoryValuebyControlName("Treble"), true);
            Set(ParamId.RALMEDEX_APO_CLARITY, GetAdvanceLevelsFactoryValuebyControlName("Voice"), true);
        }
    }
}
