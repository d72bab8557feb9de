/*
 * Shows one profile, picked by its name, as a radio button that is checked exactly when that
 * profile is the global one. ProfileName is resolved against the settings' profile list into
 * _profile, and that decides whether the button is enabled. On load the control takes the default
 * application and registers for notifications. When the user checks the button, the profile
 * becomes both the global profile and the application's profile. Later global-profile changes and
 * profile removals come back as notifications and are queued on the dispatcher, where they re-sync
 * the check state or re-resolve the name.
 */
using NahimicSettingsControlLib;
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsWPFControls.ProfileControls;


namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Interaction logic for GlobalProfileRadioButton.xaml
    /// </summary>

    [TemplatePart(Name = "PART_RadioButton", Type = typeof(RadioButton))]
    public partial class GlobalProfileRadioButton : UserControl, INSNotificationClient2, INSNotificationClient
    {
        /// <summary>
        /// Set on load to the default application. A change re-syncs the check state, and checking
        /// the button also applies the profile to this application.
        /// </summary>
        public static readonly DependencyProperty ApplicationProperty = DependencyProperty.Register("Application", typeof(INSApplication), typeof(GlobalProfileRadioButton),
            new PropertyMetadata(new PropertyChangedCallback(OnApplicationChanged)));

        /// <summary>
        /// Each change looks the name up again, with an exact, case-sensitive match, and then
        /// re-syncs the check state.
        /// </summary>
        public static readonly DependencyProperty ProfileNameProperty = DependencyProperty.Register("ProfileName", typeof(string), typeof(GlobalProfileRadioButton),
            new PropertyMetadata(new PropertyChangedCallback(OnProfileNameChanged)));

        /// The profile id of the chosen profile

        public static readonly DependencyProperty CurrentProfileIdProperty = DependencyProperty.Register("CurrentProfileId", typeof(Guid), typeof(GlobalProfileRadioButton),
            new PropertyMetadata(SettingsUserControl.DefaultProfileId));

        public event EventHandler Checked;

        public event EventHandler Unchecked;

        /// <summary>
        /// Profile matched by ProfileName. It is null when no profile has that name or the lookup
        /// threw, and null keeps the button unchecked and disabled.
        /// </summary>
        private NSProfile _profile = null;

        private static void OnApplicationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GlobalProfileRadioButton profileRadioButton = (GlobalProfileRadioButton)d;
            profileRadioButton.UpdateRadioButton();
        }

        private static void OnProfileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GlobalProfileRadioButton profileRadioButton = (GlobalProfileRadioButton)d;

            profileRadioButton.SetProfile(e.NewValue.ToString());
            profileRadioButton.UpdateRadioButton();
        }

        public INSApplication Application
        {
            get { return (INSApplication)GetValue(ApplicationProperty); }
            set { SetValue(ApplicationProperty, value); }
        }

        public Guid CurrentProfileId
        {
            get { return (Guid)GetValue(CurrentProfileIdProperty); }
            set { SetValue(CurrentProfileIdProperty, value); }
        }

        public string ProfileName
        {
            get { return (string)GetValue(ProfileNameProperty); }
            set { SetValue(ProfileNameProperty, value); }
        }

        /// <summary>
        /// Guid.Empty while ProfileName matches no profile.
        /// </summary>
        public Guid ProfileId
        {
            get
            {
                if (_profile == null)
                    return Guid.Empty;
                else
                    return _profile.ID;
            }
        }
        public GlobalProfileRadioButton()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            INSApplication app = null;
            // Assigning Application calls OnApplicationChanged only when the value actually
            // differs from the current one.
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out app);
            Application = app;

            if (_profile == null)
            {
                PART_RadioButton.IsChecked = false;
                PART_RadioButton.IsEnabled = false;
            }
            else
            {
                UpdateRadioButton();
            }
            // Subscribing after the initial sync means the programmatic IsChecked = true above
            // does not write the profile back. Once subscribed, a later programmatic check from
            // false to true does raise Checked and reapplies the profile.
            PART_RadioButton.Checked += PART_RadioButton_Checked;

            // Needed so that ProfileRemoved and GlobalProfileSelectionChanged reach this control.
            // Unloaded undoes both the subscription and the registration, so repeated load and
            // unload cycles keep only one of each.
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_RadioButton.Checked -= PART_RadioButton_Checked;

            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        private void PART_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Order matters here. The profile is applied first, then subscribers run, and then
            // UpdateRadioButton reads the global profile back, so the check state and
            // CurrentProfileId show what the settings actually hold.
            SetProfile();
            if (Checked != null)
                Checked(this, e);

            UpdateRadioButton();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template supplies its own PART_RadioButton, that replaces the field, and
            // every later enable or check change goes to the templated button.
            RadioButton radioButton = GetTemplateChild("PART_RadioButton") as RadioButton;
            if (radioButton != null)
                PART_RadioButton = radioButton;
        }
        /// <summary>
        /// Scans the profiles by index and stops at the first exact name match. Example: with
        /// profiles Music and Gaming, the name Gaming matches at i = 1, sets _profile and enables
        /// the button. The check state is left to UpdateRadioButton.
        /// </summary>
        private void SetProfile(string profileName)
        {
            try
            {
                int count = 0;
                NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref count);

                for (int i = 0; i < count; i++)
                {
                    INSProfile profile = null;
                    NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref profile);
                    string name = null;
                    profile.GetName(out name);

                    if (name == profileName)
                    {
                        _profile = new NSProfile(profile);
                        PART_RadioButton.IsEnabled = true;
                        return;
                    }
                }
            }
            catch
            {
            }
            // Reached when no name matched or any settings call threw. Both cases leave the button
            // unchecked and disabled.
            _profile = null;
            PART_RadioButton.IsChecked = false;
            PART_RadioButton.IsEnabled = false;
        }
        /// <summary>
        /// Does nothing while _profile is null. Otherwise it reads the global profile's ID into
        /// CurrentProfileId and checks the button only when that ID equals _profile.ID. Example: if
        /// the global ID equals our ID the button is checked, and if it differs the button is
        /// unchecked.
        /// </summary>
        private void UpdateRadioButton()
        {
            Guid currentProfileId = Guid.Empty;
            if (_profile != null)
            {
                INSProfile profile;
                NahimicSettingsControl.s_NahimicSettings.GetGlobalProfile(out profile);
                profile.GetId(ref currentProfileId);
                CurrentProfileId = currentProfileId;

                if (_profile.ID == currentProfileId)
                    PART_RadioButton.IsChecked = true;
                else
                    PART_RadioButton.IsChecked = false;
            }
        }
        private void SetProfile()
        {
            if (_profile != null)
            {
                // The global profile is set first and the application profile second. Nothing is
                // applied while _profile is null.
                NahimicSettingsControl.s_NahimicSettings.SetGlobalProfile(_profile.INSProfile);
                //Set the linked application profile
                Application.SetProfile(_profile.INSProfile);
            }
        }

        #region INSNotificationClient

        public void ApplicationChanged(Guid appId)
        {

        }

        public void ProfileAdded(Guid profileId)
        {

        }

        public void ProfileRemoved(Guid profileId)
        {
            // Queued on the control's dispatcher so the WPF properties are touched on its thread.
            // If the removed profile was ours, the name no longer matches and the button is
            // disabled.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                SetProfile(ProfileName);
            })
            );
        }

        public void GlobalSettingChanged(ENahimicSetting value)
        {

        }

        public void GlobalProfileSelectionChanged(Guid newGlobalProfileId)
        {
            // The ID argument is ignored. UpdateRadioButton reads the current global profile
            // itself.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
               {
                   UpdateRadioButton();
               })
           );
        }

        public void GlobalStreamListChanged()
        {

        }

        public void ApplicationAdded(Guid appId)
        {

        }

        public void ApplicationRemoved(Guid appId)
        {

        }

        public void ApplicationSettingChanged(Guid appId, ENahimicSetting eSetting)
        {

        }

        public void ApplicationStreamListChanged(Guid appId)
        {

        }

        public void ProfileChanged(Guid profileId)
        {

        }

        public void ProfileSettingChanged(Guid profileId, ENahimicSetting eSetting)
        {

        }
        #endregion  INSNotificationClient
    }

}
