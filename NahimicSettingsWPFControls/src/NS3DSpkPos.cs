/*
 * Holds a named, read-only set of eight float values, one per speaker of a 7.1 layout, and matches
 * it against the engine's speaker-position settings. SetSettings writes each value to the setting
 * for the same speaker in the handler's setting list, and IsNS3DSpkPosSelected reports whether the
 * list already holds exactly these values. Both walk the same list and map settings to fields
 * through the same eight-way switch, so the list may contain only speaker-position settings.
 * ToString returns the name, so a list control showing these objects displays the name.
 */
using NahimicSettingsControlLib;
using System;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Values are fixed at construction and there are no setters, so a different layout needs a new
    /// instance.
    /// </summary>
    public class NS3DSpkPos
    {
        private string name;
        /// <summary>
        /// Per the switches below, the rear fields go to the BL and BR settings, the side fields to
        /// SL and SR, and the subwoofer field to LFE.
        /// </summary>
        private float channelPositionFrontLeft71;
        private float channelPositionFrontRight71;
        private float channelPositionCenter71;
        private float channelPositionSubWoofer71;
        private float channelPositionRearLeft71;
        private float channelPositionRearRight71;
        private float channelPositionSideLeft71;
        private float channelPositionSideRight71;

        public String Name
        {
            get
            {
                return name;
            }
        }
        public float ChannelPositionFrontLeft71
        {
            get
            {
                return channelPositionFrontLeft71;
            }
        }
        public float ChannelPositionFrontRight71
        {
            get
            {
                return channelPositionFrontRight71;
            }
        }
        public float ChannelPositionCenter71
        {
            get
            {
                return channelPositionCenter71;
            }
        }
        public float ChannelPositionSubWoofer71
        {
            get
            {
                return channelPositionSubWoofer71;
            }
        }
        public float ChannelPositionRearLeft71
        {
            get
            {
                return channelPositionRearLeft71;
            }
        }
        public float ChannelPositionRearRight71
        {
            get
            {
                return channelPositionRearRight71;
            }
        }
        public float ChannelPositionSideLeft71
        {
            get
            {
                return channelPositionSideLeft71;
            }
        }
        public float ChannelPositionSideRight71
        {
            get
            {
                return channelPositionSideRight71;
            }
        }
        /// <summary>
        /// Takes the name, then the eight values in the order front-left, front-right, center,
        /// subwoofer, rear-left, rear-right, side-left, side-right. All eight share the float type,
        /// so swapping two arguments swaps two speakers without a compile error.
        /// </summary>
        public NS3DSpkPos(String name, float channelPositionFrontLeft71, float channelPositionFrontRight71, float channelPositionCenter71, float channelPositionSubWoofer71
            , float channelPositionRearLeft71, float channelPositionRearRight71, float channelPositionSideLeft71, float channelPositionSideRight71)
        {
            this.name = name;
            this.channelPositionFrontLeft71 = channelPositionFrontLeft71;
            this.channelPositionFrontRight71 = channelPositionFrontRight71;
            this.channelPositionCenter71 = channelPositionCenter71;
            this.channelPositionSubWoofer71 = channelPositionSubWoofer71;
            this.channelPositionRearLeft71 = channelPositionRearLeft71;
            this.channelPositionRearRight71 = channelPositionRearRight71;
            this.channelPositionSideLeft71 = channelPositionSideLeft71;
            this.channelPositionSideRight71 = channelPositionSideRight71;
        }
        /// <summary>
        /// Lets a combo box or list display the layout by its name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Writes each setting in the handler's list, matching it by the setting's identifier; an
        /// empty list writes nothing. An identifier outside the eight speaker positions throws,
        /// possibly after earlier settings in the list have already been written.
        /// </summary>
        public void SetSettings(SettingsHandler sHandler)
        {
            // The default value is only a placeholder, which GetSetting overwrites through ref for
            // each setting.
            ENahimicSetting eSetting = new ENahimicSetting();//ctor
            foreach (INSSetting nsSetting in sHandler.NSSettingList)
            {
                nsSetting.GetSetting(ref eSetting);
                switch (eSetting)
                {
                    case ENahimicSetting.NS_SETTING_SPK_POS_FL:
                        nsSetting.SetFloatSetting(channelPositionFrontLeft71);
                        break;
                    case ENahimicSetting.NS_SETTING_SPK_POS_FR:
                        nsSetting.SetFloatSetting(channelPositionFrontRight71);
                        break;
                    case ENahimicSetting.NS_SETTING_SPK_POS_FC:
                        nsSetting.SetFloatSetting(channelPositionCenter71);
                        break;
                    case ENahimicSetting.NS_SETTING_SPK_POS_LFE:
                        nsSetting.SetFloatSetting(channelPositionSubWoofer71);
                        break;
                    case ENahimicSetting.NS_SETTING_SPK_POS_BL:
                        nsSetting.SetFloatSetting(channelPositionRearLeft71);
                        break;
                    case ENahimicSetting.NS_SETTING_SPK_POS_BR:
                        nsSetting.SetFloatSetting(channelPositionRearRight71);
                        break;
                    case ENahimicSetting.NS_SETTING_SPK_POS_SL:
                        nsSetting.SetFloatSetting(channelPositionSideLeft71);
                        break;
                    case ENahimicSetting.NS_SETTING_SPK_POS_SR:
                        nsSetting.SetFloatSetting(channelPositionSideRight71);
                        break;
                    default:
                        throw new Exception("Unkwoned Setting");
                }
            }
        }
        /// <summary>
        /// Returns true only when each speaker-position setting equals its field under exact float
        /// comparison; an empty list returns true. After the first mismatch the remaining settings
        /// are skipped, so an unknown setting later in the list throws only while every earlier one
        /// matched.
        /// </summary>
        public bool IsNS3DSpkPosSelected(SettingsHandler sHandler)
        {
            bool bRet = true;
            ENahimicSetting eSetting = new ENahimicSetting();//ctor
            foreach (INSSetting nsSetting in sHandler.NSSettingList)
            {
                if (bRet)
                {
                    nsSetting.GetSetting(ref eSetting);
                    Single fvalue;
                    // The value is read before the identifier is checked, so an unknown setting is
                    // still read once before the throw.
                    nsSetting.GetFloatSetting(out fvalue);
                    switch (eSetting)
                    {
                        case ENahimicSetting.NS_SETTING_SPK_POS_FL:
                            // The comparison is exact: 0.5f matches 0.5f but not 0.50001f, and NaN
                            // never matches.
                            if (channelPositionFrontLeft71 != fvalue)
                            {
                                bRet = false;
                            }
                            break;
                        case ENahimicSetting.NS_SETTING_SPK_POS_FR:
                            if (channelPositionFrontRight71 != fvalue)
                            {
                                bRet = false;
                            }
                            break;
                        case ENahimicSetting.NS_SETTING_SPK_POS_FC:
                            if (channelPositionCenter71 != fvalue)
                            {
                                bRet = false;
                            }
                            break;
                        case ENahimicSetting.NS_SETTING_SPK_POS_LFE:
                            if (channelPositionSubWoofer71 != fvalue)
                            {
                                bRet = false;
                            }
                            break;
                        case ENahimicSetting.NS_SETTING_SPK_POS_BL:
                            if (channelPositionRearLeft71 != fvalue)
                            {
                                bRet = false;
                            }
                            break;
                        case ENahimicSetting.NS_SETTING_SPK_POS_BR:
                            if (channelPositionRearRight71 != fvalue)
                            {
                                bRet = false;
                            }
                            break;
                        case ENahimicSetting.NS_SETTING_SPK_POS_SL:
                            if (channelPositionSideLeft71 != fvalue)
                            {
                                bRet = false;
                            }
                            break;
                        case ENahimicSetting.NS_SETTING_SPK_POS_SR:
                            if (channelPositionSideRight71 != fvalue)
                            {
                                bRet = false;
                            }
                            break;
                        default:
                            throw new Exception("Unkwoned Setting");
                    }
                }
            }
            return bRet;
        }
    }
}
