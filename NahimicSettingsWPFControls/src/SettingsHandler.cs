using NahimicSettingsControlLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NahimicSettingsWPFControls
{
    public class NahimicSettingEntry
    {
        public ENahimicSetting Setting { get; }

        public NahimicSettingEntry(ENahimicSetting setting)
        {
            Setting = setting;
        }
    }

    public class NahimicSettingEntryList : List<NahimicSettingEntry>
    {
    }

    /// <summary>
    /// Opens the listed settings in the store of the global profile and hands each change of one of
    /// them to its control's Notify. When another profile becomes the global one, the list is opened
    /// again in it. It holds no WPF type.
    /// </summary>
    public class SettingsHandler : INSNotificationClient2
    {
        private readonly Action<ENahimicSetting> _notify;
        private NahimicSettingEntryList _nSettingList;
        private Guid _profileId;

        /// <summary>
        /// Set while the control shows the server's values, so its own selection changes are not
        /// written back.
        /// </summary>
        public bool IsMuted { get; set; }

        /// <summary>
        /// Set while a pick of the user waits to be applied; changes are not handed on meanwhile.
        /// </summary>
        public bool IsBlind { get; set; }

        public INSProfile NSProfile { get; private set; }

        /// <summary>
        /// The first setting of the list, which stands for the whole group.
        /// </summary>
        public INSSetting NSSetting
        {
            get { return NSSettingList.FirstOrDefault(); }
        }

        public List<INSSetting> NSSettingList { get; } = new List<INSSetting>();

        public SettingsHandler(Action<ENahimicSetting> notify)
        {
            _notify = notify;
        }

        public NahimicSettingEntryList NSettingList
        {
            get { return _nSettingList; }
            set
            {
                INSControl nahimicSettings = NahimicSettingsControl.s_NahimicSettings;
                if (NSProfile == null)
                {
                    INSNotificationClient client = this;
                    nahimicSettings.RegisterNotificationClient(ref client);
                }
                INSProfile profile;
                nahimicSettings.GetGlobalProfile(out profile);
                profile.GetId(ref _profileId);
                NSProfile = profile;
                _nSettingList = value;

                INSStore store;
                nahimicSettings.OpenStore(out store);
                NSSettingList.Clear();
                foreach (NahimicSettingEntry entry in value)
                {
                    INSSetting setting;
                    store.OpenSetting(entry.Setting, out setting);
                    NSSettingList.Add(setting);
                }
            }
        }

        public void ProfileSettingChanged(Guid profileId, ENahimicSetting eSetting)
        {
            if (!IsBlind && profileId == _profileId && _nSettingList.Any(entry => entry.Setting == eSetting))
            {
                _notify(eSetting);
            }
        }

        /// <summary>
        /// Reopens the list in the new global profile and hands each of its settings to notify.
        /// </summary>
        public void GlobalProfileSelectionChanged(Guid newGlobalProfileId)
        {
            NSettingList = _nSettingList;
            foreach (NahimicSettingEntry entry in _nSettingList)
            {
                _notify(entry.Setting);
            }
        }

        public void ApplicationChanged(Guid appId)
        {
        }

        public void ProfileAdded(Guid profileId)
        {
        }

        public void ProfileRemoved(Guid profileId)
        {
        }
    }
}
