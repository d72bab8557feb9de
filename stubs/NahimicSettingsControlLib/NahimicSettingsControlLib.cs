// Stand-in for NahimicSettingsControlLib, the maker's settings COM server (INSControl), which cannot be had here.
// An in-memory server: each profile keeps a value for every setting, one profile is the global one (its
// settings are the store), each application has a profile, and registered clients are told of each change.
// Only the members that NahimicSettingsWPFControls (005) and NhSMConfig (009) call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NahimicSettingsControlLib
{
    public enum ENahimicSetting
    {
        NS_SETTING_CUSTOM_0, NS_SETTING_CUSTOM_1, NS_SETTING_CUSTOM_2, NS_SETTING_CUSTOM_3, NS_SETTING_CUSTOM_4,
        NS_SETTING_CUSTOM_5, NS_SETTING_CUSTOM_6, NS_SETTING_CUSTOM_7, NS_SETTING_CUSTOM_8, NS_SETTING_CUSTOM_9,
        NS_SETTING_CAPTURE_CUSTOM_0, NS_SETTING_CAPTURE_CUSTOM_1, NS_SETTING_CAPTURE_CUSTOM_2, NS_SETTING_CAPTURE_CUSTOM_3,
        NS_SETTING_CAPTURE_CUSTOM_4, NS_SETTING_CAPTURE_CUSTOM_5, NS_SETTING_CAPTURE_CUSTOM_6, NS_SETTING_CAPTURE_CUSTOM_7,
        NS_SETTING_CAPTURE_CUSTOM_8, NS_SETTING_CAPTURE_CUSTOM_9,
        NS_SETTING_SPK_POS_FL, NS_SETTING_SPK_POS_FR, NS_SETTING_SPK_POS_FC, NS_SETTING_SPK_POS_LFE,
        NS_SETTING_SPK_POS_BL, NS_SETTING_SPK_POS_BR, NS_SETTING_SPK_POS_SL, NS_SETTING_SPK_POS_SR,
        EnumEnableDisableTheThemeEngine
    }

    public enum ENahimicSettingType { NS_SETTING_TYPE_BOOL, NS_SETTING_TYPE_FLOAT, NS_SETTING_TYPE_LONG }

    public interface INSNotificationClient
    {
        void ApplicationChanged(Guid appId);
        void ProfileAdded(Guid profileId);
        void ProfileRemoved(Guid profileId);
        void ProfileSettingChanged(Guid profileId, ENahimicSetting eSetting);
    }

    public interface INSNotificationClient2 : INSNotificationClient
    {
        void GlobalProfileSelectionChanged(Guid newGlobalProfileId);
    }

    public interface INSSetting
    {
        void GetSetting(ref ENahimicSetting eSetting);
        void GetType(out ENahimicSettingType eType);
        void GetBoolSetting(out bool bValue);
        void SetBoolSetting(bool bValue);
        void GetFloatSetting(out float fValue);
        void SetFloatSetting(float fValue);
        void SetLongSetting(int lValue);
        void CanBeReset(out bool bCanBeReset);
        void Reset();
        void GetBoolTraits(out bool bDefault);
        void GetFloatTraits(out float fDefault, out float fMin, out float fMax);
        void GetLongTraits(out int lDefault, out int lMin, out int lMax);
    }

    public interface INSStore
    {
        void OpenSetting(ENahimicSetting eSetting, out INSSetting setting);
    }

    public interface INSProfile
    {
        void GetName(out string name);
        void GetId(ref Guid id);
        void CanBeReset(ref bool bCanBeReset);
        void Reset();
        void CanBeDeleted(ref bool bCanBeDeleted);
        void GetEqPresetCount(out int count);
        void GetEqPresetName(int index, out string name);
        void GetCurrentEqPreset(out string name);
        void SetCurrentEqPreset(string name);
    }

    public interface INSApplication
    {
        void SetProfile(INSProfile profile);
        void GetExeName(ref string exeName);
        void GetProfile(out INSProfile profile);
    }

    public interface INSControl
    {
        void OpenStore(out INSStore store);
        void OpenProfile(Guid profileId, out INSProfile profile);
        void RemoveProfile(INSProfile profile);
        void AddProfile(string name, ref INSProfile profile);
        void GetProfileCount(ref int count);
        void GetProfile(int index, ref INSProfile profile);
        void GetGlobalProfile(out INSProfile profile);
        void SetGlobalProfile(INSProfile profile);
        void OpenDefaultApplication(out INSApplication application);
        void OpenApplication(string exeName, ref INSApplication application);
        void RegisterNotificationClient(ref INSNotificationClient client);
        void UnregisterNotificationClient(ref INSNotificationClient client);
        void GetCaptureEqPresetCount(out int count);
        void GetCaptureEqPresetName(int index, out string name);
        void GetCurrentCaptureEqPreset(out string name);
        void SetCurrentCaptureEqPreset(string name);
    }

    /// <summary>The server object, handed out as INSControl.</summary>
    public class NSControl : INSControl
    {
        static readonly (string Name, float[] Gains)[] RenderPresets =
        {
            ("Flat", new float[10]),
            ("Bass", new float[] { 6, 5, 4, 2, 0, 0, 0, 0, 0, 0 }),
            ("Treble", new float[] { 0, 0, 0, 0, 0, 0, 2, 4, 5, 6 })
        };
        static readonly (string Name, float[] Gains)[] CapturePresets =
        {
            ("Flat", new float[10]),
            ("Voice", new float[] { -6, -4, 0, 2, 4, 4, 2, 0, -2, -4 })
        };
        static readonly float[] SpeakerAngles = { -30, 30, 0, 0, -150, 150, -90, 90 };

        readonly List<INSNotificationClient> _clients = new List<INSNotificationClient>();
        readonly List<Profile> _profiles = new List<Profile>();
        readonly List<App> _applications = new List<App>();
        Profile _global;

        public NSControl()
        {
            foreach (string name in new[] { "Music", "Movie", "Gaming", "Communication" })
                _profiles.Add(new Profile(this, name, false));
            _global = _profiles[0];
        }

        /// <summary>Type, default, minimum and maximum of a setting.</summary>
        static (ENahimicSettingType Type, object Default, object Min, object Max) Traits(ENahimicSetting e)
        {
            if (e == ENahimicSetting.EnumEnableDisableTheThemeEngine)
                return (ENahimicSettingType.NS_SETTING_TYPE_BOOL, true, false, true);
            if (e >= ENahimicSetting.NS_SETTING_SPK_POS_FL)
                return (ENahimicSettingType.NS_SETTING_TYPE_FLOAT, SpeakerAngles[e - ENahimicSetting.NS_SETTING_SPK_POS_FL], -180f, 180f);
            return (ENahimicSettingType.NS_SETTING_TYPE_FLOAT, 0f, -12f, 12f);
        }

        void Tell(Action<INSNotificationClient> call)
        {
            foreach (INSNotificationClient client in _clients.ToArray())
                call(client);
        }

        public void OpenStore(out INSStore store) { store = _global; }
        public void OpenProfile(Guid profileId, out INSProfile profile) { profile = _profiles.FirstOrDefault(p => p.Id == profileId); }
        public void GetProfileCount(ref int count) { count = _profiles.Count; }
        public void GetProfile(int index, ref INSProfile profile) { profile = _profiles[index]; }
        public void GetGlobalProfile(out INSProfile profile) { profile = _global; }

        public void AddProfile(string name, ref INSProfile profile)
        {
            Profile added = new Profile(this, name, true);
            _profiles.Add(added);
            profile = added;
            Tell(c => c.ProfileAdded(added.Id));
        }

        /// <summary>The global profile and the applications that had the removed one fall back to the first.</summary>
        public void RemoveProfile(INSProfile profile)
        {
            Profile removed = (Profile)profile;
            if (!_profiles.Remove(removed))
                return;
            foreach (App app in _applications.Where(a => a.Profile == removed))
                app.Profile = _profiles[0];
            Tell(c => c.ProfileRemoved(removed.Id));
            if (_global == removed)
                SetGlobalProfile(_profiles[0]);
        }

        public void SetGlobalProfile(INSProfile profile)
        {
            if (_global == profile)
                return;
            _global = (Profile)profile;
            Tell(c => (c as INSNotificationClient2)?.GlobalProfileSelectionChanged(_global.Id));
        }

        /// <summary>The default application is the one named "Default".</summary>
        public void OpenDefaultApplication(out INSApplication application)
        {
            application = null;
            OpenApplication("Default", ref application);
        }

        /// <summary>An application opened for the first time gets the global profile.</summary>
        public void OpenApplication(string exeName, ref INSApplication application)
        {
            App app = _applications.FirstOrDefault(a => a.ExeName == exeName);
            if (app == null)
                _applications.Add(app = new App(this, exeName, _global));
            application = app;
        }

        public void RegisterNotificationClient(ref INSNotificationClient client) { _clients.Add(client); }
        public void UnregisterNotificationClient(ref INSNotificationClient client) { _clients.Remove(client); }

        public void GetCaptureEqPresetCount(out int count) { count = CapturePresets.Length; }
        public void GetCaptureEqPresetName(int index, out string name) { name = CapturePresets[index].Name; }
        public void GetCurrentCaptureEqPreset(out string name) { name = _global.CurrentPreset(CapturePresets, ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_0); }
        public void SetCurrentCaptureEqPreset(string name) { _global.ApplyPreset(CapturePresets, ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_0, name); }

        class Profile : INSProfile, INSStore
        {
            readonly NSControl _owner;
            readonly string _name;
            readonly bool _deletable;
            readonly Dictionary<ENahimicSetting, object> _values = new Dictionary<ENahimicSetting, object>();
            public readonly Guid Id = Guid.NewGuid();

            public Profile(NSControl owner, string name, bool deletable)
            {
                _owner = owner;
                _name = name;
                _deletable = deletable;
                foreach (ENahimicSetting e in Enum.GetValues(typeof(ENahimicSetting)))
                    _values[e] = Traits(e).Default;
            }

            public object Get(ENahimicSetting e) { return _values[e]; }

            public void Set(ENahimicSetting e, object value)
            {
                if (Equals(_values[e], value))
                    return;
                _values[e] = value;
                _owner.Tell(c => c.ProfileSettingChanged(Id, e));
            }

            /// <summary>The preset whose gains the ten settings from first on hold, or null.</summary>
            public string CurrentPreset((string Name, float[] Gains)[] presets, ENahimicSetting first)
            {
                return presets.FirstOrDefault(p => p.Gains.Select((g, i) => (float)_values[first + i] == g).All(b => b)).Name;
            }

            public void ApplyPreset((string Name, float[] Gains)[] presets, ENahimicSetting first, string name)
            {
                float[] gains = presets.First(p => p.Name == name).Gains;
                for (int i = 0; i < gains.Length; i++)
                    Set(first + i, gains[i]);
            }

            public void OpenSetting(ENahimicSetting eSetting, out INSSetting setting) { setting = new Setting(this, eSetting); }
            public void GetName(out string name) { name = _name; }
            public void GetId(ref Guid id) { id = Id; }
            public void CanBeReset(ref bool bCanBeReset) { bCanBeReset = _values.Any(v => !Equals(v.Value, Traits(v.Key).Default)); }
            public void Reset() { foreach (ENahimicSetting e in _values.Keys.ToArray()) Set(e, Traits(e).Default); }
            public void CanBeDeleted(ref bool bCanBeDeleted) { bCanBeDeleted = _deletable; }
            public void GetEqPresetCount(out int count) { count = RenderPresets.Length; }
            public void GetEqPresetName(int index, out string name) { name = RenderPresets[index].Name; }
            public void GetCurrentEqPreset(out string name) { name = CurrentPreset(RenderPresets, ENahimicSetting.NS_SETTING_CUSTOM_0); }
            public void SetCurrentEqPreset(string name) { ApplyPreset(RenderPresets, ENahimicSetting.NS_SETTING_CUSTOM_0, name); }
        }

        class Setting : INSSetting
        {
            readonly Profile _profile;
            readonly ENahimicSetting _setting;

            public Setting(Profile profile, ENahimicSetting setting) { _profile = profile; _setting = setting; }

            public void GetSetting(ref ENahimicSetting eSetting) { eSetting = _setting; }
            public void GetType(out ENahimicSettingType eType) { eType = Traits(_setting).Type; }
            public void GetBoolSetting(out bool bValue) { bValue = (bool)_profile.Get(_setting); }
            public void SetBoolSetting(bool bValue) { _profile.Set(_setting, bValue); }
            public void GetFloatSetting(out float fValue) { fValue = (float)_profile.Get(_setting); }
            public void SetFloatSetting(float fValue) { _profile.Set(_setting, fValue); }
            public void SetLongSetting(int lValue) { _profile.Set(_setting, lValue); }
            public void CanBeReset(out bool bCanBeReset) { bCanBeReset = !Equals(_profile.Get(_setting), Traits(_setting).Default); }
            public void Reset() { _profile.Set(_setting, Traits(_setting).Default); }
            public void GetBoolTraits(out bool bDefault) { bDefault = (bool)Traits(_setting).Default; }

            public void GetFloatTraits(out float fDefault, out float fMin, out float fMax)
            {
                var t = Traits(_setting);
                fDefault = (float)t.Default; fMin = (float)t.Min; fMax = (float)t.Max;
            }

            public void GetLongTraits(out int lDefault, out int lMin, out int lMax)
            {
                var t = Traits(_setting);
                lDefault = (int)t.Default; lMin = (int)t.Min; lMax = (int)t.Max;
            }
        }

        class App : INSApplication
        {
            readonly NSControl _owner;
            readonly Guid _id = Guid.NewGuid();
            public readonly string ExeName;
            public Profile Profile;

            public App(NSControl owner, string exeName, Profile profile) { _owner = owner; ExeName = exeName; Profile = profile; }

            public void SetProfile(INSProfile profile)
            {
                Profile = (Profile)profile;
                _owner.Tell(c => c.ApplicationChanged(_id));
            }

            public void GetExeName(ref string exeName) { exeName = ExeName; }
            public void GetProfile(out INSProfile profile) { profile = Profile; }
        }
    }
}
