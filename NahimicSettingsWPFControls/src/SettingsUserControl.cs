using NahimicSettingsControlLib;
using System;
using System.Windows.Controls;

namespace NahimicSettingsWPFControls
{
    public delegate void ProfileSettingChangedEvent(object sender, Guid profileId, ENahimicSetting eSetting);

    /// <summary>
    /// Base and XAML root of the controls that work on a group of settings. Setting NSettingList
    /// opens the group through the SettingsHandler, which hands each change of it to Notify.
    /// </summary>
    public class SettingsUserControl : UserControl
    {
        public static readonly Guid DefaultProfileId = Guid.Empty;

        public SettingsHandler SettingsHandler { get; }

        public NahimicSettingEntryList NSettingList
        {
            get { return SettingsHandler.NSettingList; }
            set { SettingsHandler.NSettingList = value; }
        }

        public SettingsUserControl()
        {
            SettingsHandler = new SettingsHandler(Notify);
        }

        public SettingsUserControl(bool bExpertMode) : this()
        {
        }

        public virtual void Notify(ENahimicSetting eSetting)
        {
        }
    }
}
