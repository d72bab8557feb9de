using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using NahimicSettingsWPFControls.ProfileControls;
using Xunit;

// Only classes that hold no WPF type: under Mono the controls themselves cannot load.
public class SettingsTests
{
    static SettingsHandler Open(List<ENahimicSetting> notified, params ENahimicSetting[] settings)
    {
        NahimicSettingsControl.s_NahimicSettings = new NSControl();
        SettingsHandler handler = new SettingsHandler(notified.Add);
        NahimicSettingEntryList list = new NahimicSettingEntryList();
        foreach (ENahimicSetting setting in settings)
            list.Add(new NahimicSettingEntry(setting));
        handler.NSettingList = list;
        return handler;
    }

    static readonly ENahimicSetting[] Speakers =
    {
        ENahimicSetting.NS_SETTING_SPK_POS_FL, ENahimicSetting.NS_SETTING_SPK_POS_FR, ENahimicSetting.NS_SETTING_SPK_POS_FC,
        ENahimicSetting.NS_SETTING_SPK_POS_LFE, ENahimicSetting.NS_SETTING_SPK_POS_BL, ENahimicSetting.NS_SETTING_SPK_POS_BR,
        ENahimicSetting.NS_SETTING_SPK_POS_SL, ENahimicSetting.NS_SETTING_SPK_POS_SR
    };

    [Fact]
    public void SpeakerLayoutIsWrittenAndThenSelected()
    {
        SettingsHandler handler = Open(new List<ENahimicSetting>(), Speakers);
        NS3DSpkPos wide = new NS3DSpkPos("Wide", -45, 45, 0, 0, -135, 135, -100, 100);
        NS3DSpkPos narrow = new NS3DSpkPos("Narrow", -20, 20, 0, 0, -160, 160, -80, 80);

        Assert.False(wide.IsNS3DSpkPosSelected(handler));
        wide.SetSettings(handler);

        Assert.True(wide.IsNS3DSpkPosSelected(handler));
        Assert.False(narrow.IsNS3DSpkPosSelected(handler));
    }

    [Fact]
    public void SpeakerLayoutRefusesAnotherSetting()
    {
        SettingsHandler handler = Open(new List<ENahimicSetting>(), ENahimicSetting.NS_SETTING_SPK_POS_FL, ENahimicSetting.NS_SETTING_CUSTOM_0);
        Assert.Throws<Exception>(() => new NS3DSpkPos("Wide", -45, 45, 0, 0, -135, 135, -100, 100).SetSettings(handler));
    }

    [Fact]
    public void ChangesReachNotifyOnlyForListedSettingsAndNotWhileBlind()
    {
        List<ENahimicSetting> notified = new List<ENahimicSetting>();
        SettingsHandler handler = Open(notified, ENahimicSetting.NS_SETTING_CUSTOM_0);

        handler.NSProfile.SetCurrentEqPreset("Bass");
        Assert.Equal(ENahimicSetting.NS_SETTING_CUSTOM_0, Assert.Single(notified));

        handler.IsBlind = true;
        handler.NSSetting.SetFloatSetting(1);
        Assert.Single(notified);
    }

    [Fact]
    public void HandlerFollowsTheGlobalProfile()
    {
        List<ENahimicSetting> notified = new List<ENahimicSetting>();
        SettingsHandler handler = Open(notified, ENahimicSetting.NS_SETTING_CUSTOM_0);
        INSControl nahimicSettings = NahimicSettingsControl.s_NahimicSettings;
        INSProfile music = handler.NSProfile, gaming = null;
        nahimicSettings.GetProfile(2, ref gaming);

        nahimicSettings.SetGlobalProfile(gaming);
        Assert.Same(gaming, handler.NSProfile);
        Assert.Equal(ENahimicSetting.NS_SETTING_CUSTOM_0, Assert.Single(notified));

        handler.NSProfile.SetCurrentEqPreset("Bass");
        handler.NSSetting.GetFloatSetting(out float gain);
        music.GetCurrentEqPreset(out string musicPreset);
        Assert.Equal(6f, gain);
        Assert.Equal("Flat", musicPreset);
        Assert.Equal(2, notified.Count);
    }

    [Fact]
    public void ProfilesBuiltForTheSameProfileAreEqual()
    {
        INSControl nahimicSettings = new NSControl();
        INSProfile first = null, second = null;
        nahimicSettings.GetProfile(0, ref first);
        nahimicSettings.GetProfile(1, ref second);

        Assert.Equal(new NSProfile(first), new NSProfile(first) { Name = "Custom" });
        Assert.NotEqual(new NSProfile(first), new NSProfile(second));
    }
}
