/*
 * Presents the profiles available to one application and keeps the selection in step with that
 * application's active profile. Built-in profiles named Music, Movie, Gaming and Communication are
 * shown under the configurable option strings. Deletable profiles are hidden, except the one named
 * after the application's exe, which is listed last as the custom entry and is created when it is
 * missing. LoadProfiles rebuilds the list and UpdateSelectedProfile selects the application's
 * profile while _bUpdateUI is set. That flag lets the selection handler tell a programmatic
 * selection from a user's choice, which it writes back to the application. Profile and application
 * notifications are queued on the dispatcher and rebuild or re-sync the list.
 */
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls.ProfileControls;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace NahimicSettingsWPFControls
{
    public class ProfileComboBox : ComboBox, INSNotificationClient
    {
        /// <summary>
        /// Updated to the selected item's ID on every selection, whether the user or
        /// UpdateSelectedProfile made it. It is not read back to choose the selection.
        /// </summary>
        public static readonly DependencyProperty ProfileIdProperty = DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileComboBox),
                new PropertyMetadata(SettingsUserControl.DefaultProfileId));

        /// <summary>
        /// The default "Default" never calls OnApplicationNameChanged. Until a name is set, the
        /// Loaded handler opens the default application instead.
        /// </summary>
        public static readonly DependencyProperty ApplicationNameProperty = DependencyProperty.Register("ApplicationName", typeof(string), typeof(ProfileComboBox),
            new PropertyMetadata("Default", new PropertyChangedCallback(OnApplicationNameChanged)));

        /// <summary>
        /// Display text for the built-in Music profile. An empty string keeps the raw profile name,
        /// and the same rule holds for the Movie, Gaming and Communication strings.
        /// </summary>
        public static readonly DependencyProperty MusicOptionStringProperty = DependencyProperty.Register("MusicOptionString", typeof(string), typeof(ProfileComboBox),
            new PropertyMetadata("Music", new PropertyChangedCallback(OnMusicOptionStringChanged)));

        public static readonly DependencyProperty MovieOptionStringProperty = DependencyProperty.Register("MovieOptionString", typeof(string), typeof(ProfileComboBox),
            new PropertyMetadata("Movie", new PropertyChangedCallback(OnMovieOptionStringChanged)));

        public static readonly DependencyProperty GamingOptionStringProperty = DependencyProperty.Register("GamingOptionString", typeof(string), typeof(ProfileComboBox),
            new PropertyMetadata("Gaming", new PropertyChangedCallback(OnGamingOptionStringChanged)));

        public static readonly DependencyProperty CommunicationOptionStringProperty = DependencyProperty.Register("CommunicationOptionString", typeof(string), typeof(ProfileComboBox),
            new PropertyMetadata("Communication", new PropertyChangedCallback(OnCommunicationOptionStringChanged)));

        /// <summary>
        /// Display name of the custom entry, which LoadProfiles always adds as the last item.
        /// </summary>
        public static readonly DependencyProperty CustomOptionStringProperty = DependencyProperty.Register("CustomOptionString", typeof(string), typeof(ProfileComboBox),
            new PropertyMetadata("Custom", new PropertyChangedCallback(OnCustomOptionStringChanged)));


        /// <summary>
        /// Raised for setting changes on any profile, not only the selected one.
        /// </summary>
        public event ProfileSettingChangedEvent SettingChanged;
        #region Dependency property call backs

        private static void OnApplicationNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox _instance = (ProfileComboBox)d;
            string value = (string)e.NewValue;
            // If opening the application throws, the combo box is hidden and _application keeps
            // its previous value. Once loaded, the list is rebuilt for the new application's
            // custom profile.
            if (value != null)
            {
                try
                {
                    NahimicSettingsControl.s_NahimicSettings.OpenApplication(value, ref _instance._application);
                }
                catch
                {
                    _instance.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                _instance._application = null;
            }

            // UpdateSelectedProfile returns at once when _application is null, so in that case
            // only a loaded control with an application gets a rebuilt list.
            if (_instance.IsLoaded && _instance._application != null)
                _instance.LoadProfiles();
            else
                _instance.UpdateSelectedProfile();
        }

        private static void OnMusicOptionStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox _instance = (ProfileComboBox)d;
            string newStringValue = (string)e.NewValue;
            string oldStringValue = (string)e.OldValue;

            // An empty old value means LoadProfiles kept the raw name "Music" for that item, so
            // the lookup falls back to it. Example: changing "" to "Musique" renames the item
            // still called Music.
            if (string.IsNullOrEmpty(oldStringValue))
                oldStringValue = "Music";

            if (newStringValue != null)
            {


                // Only the first item whose display name equals the old string is renamed. The
                // selection is then refreshed so the selected item carries the new text.
                foreach (NSProfile profile in _instance._profiles)
                {
                    if (profile.Name == oldStringValue)
                    {
                        profile.Name = newStringValue;
                        _instance.UpdateSelectedProfile();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same rename-and-reselect as for Music, keyed on the Movie string.
        /// </summary>
        private static void OnMovieOptionStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox _instance = (ProfileComboBox)d;
            string newStringValue = (string)e.NewValue;
            string oldStringValue = (string)e.OldValue;
            if (string.IsNullOrEmpty(oldStringValue))
                oldStringValue = "Movie";
            if (newStringValue != null)
            {
                foreach (NSProfile profile in _instance._profiles)
                {
                    if (profile.Name == oldStringValue)
                    {
                        profile.Name = newStringValue;
                        _instance.UpdateSelectedProfile();

                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Same rename-and-reselect as for Music, keyed on the Gaming string.
        /// </summary>
        private static void OnGamingOptionStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox _instance = (ProfileComboBox)d;
            string newStringValue = (string)e.NewValue;
            string oldStringValue = (string)e.OldValue;

            if (string.IsNullOrEmpty(oldStringValue))
                oldStringValue = "Gaming";
            if (newStringValue != null)
            {
                foreach (NSProfile profile in _instance._profiles)
                {
                    if (profile.Name == oldStringValue)
                    {
                        profile.Name = newStringValue;
                        _instance.UpdateSelectedProfile();

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same rename-and-reselect as for Music, keyed on the Communication string.
        /// </summary>
        private static void OnCommunicationOptionStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox _instance = (ProfileComboBox)d;
            string newStringValue = (string)e.NewValue;
            string oldStringValue = (string)e.OldValue;

            if (string.IsNullOrEmpty(oldStringValue))
                oldStringValue = "Communication";
            if (newStringValue != null)
            {
                foreach (NSProfile profile in _instance._profiles)
                {
                    if (profile.Name == oldStringValue)
                    {
                        profile.Name = newStringValue;
                        _instance.UpdateSelectedProfile();

                        return;
                    }
                }
            }
        }

        private static void OnCustomOptionStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox _instance = (ProfileComboBox)d;
            // Relies on the custom entry being the last item. Nothing changes when the custom
            // option is turned off.
            if (_instance._bShowCustomOption)
            {
                string newStringValue = (string)e.NewValue;

                if (newStringValue != null)
                {
                    // Guards the empty list before the first load. With three items, index 2 is
                    // renamed.
                    if (_instance._profiles.Count >= 1)
                        _instance._profiles[_instance._profiles.Count - 1].Name = newStringValue;
                }
                _instance.UpdateSelectedProfile();
            }
        }
        #endregion Dependency property call backs

        #region Properties

        public string ApplicationName
        {
            get { return (string)GetValue(ApplicationNameProperty); }
            set { SetValue(ApplicationNameProperty, value); }
        }

        public string MusicOptionString
        {
            get { return (string)GetValue(MusicOptionStringProperty); }
            set { SetValue(MusicOptionStringProperty, value); }
        }

        public string MovieOptionString
        {
            get { return (string)GetValue(MovieOptionStringProperty); }
            set { SetValue(MovieOptionStringProperty, value); }
        }

        public string GamingOptionString
        {
            get { return (string)GetValue(GamingOptionStringProperty); }
            set { SetValue(GamingOptionStringProperty, value); }
        }

        public string CommunicationOptionString
        {
            get { return (string)GetValue(CommunicationOptionStringProperty); }
            set { SetValue(CommunicationOptionStringProperty, value); }
        }

        public string CustomOptionString
        {
            get { return (string)GetValue(CustomOptionStringProperty); }
            set { SetValue(CustomOptionStringProperty, value); }
        }


        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }

        /// <summary>
        /// The same collection that LoadProfiles assigns to ItemsSource. It is cleared and refilled
        /// in place rather than replaced.
        /// </summary>
        public ObservableCollection<NSProfile> Profiles
        {
            get
            {
                return _profiles;
            }
        }



        #endregion Properties
        /// <summary>
        /// Profiles listed in the combo box
        /// </summary>
        private ObservableCollection<NSProfile> _profiles = new ObservableCollection<NSProfile>();


        /// <summary>
        /// INSApplication object of managed interface
        /// </summary>
        private INSApplication _application = null;

        /// <summary>
        /// INSProfile object of managed interface
        /// </summary>
        private NSProfile _profile = null;

        /// <summary>
        /// Enable an UI update by set the selected index
        /// </summary>
        private Boolean _bUpdateUI = false;

        /// <summary>
        /// Enable profile creation
        /// </summary>
        private Boolean _bShowCustomOption = true;

        /// <summary>
        /// Instantiation of the profile combo box
        /// </summary>
        public ProfileComboBox()
        {
            // Notification registration and list building wait for Loaded, so settings access
            // happens only once the control is in a tree.
            Loaded += ProfileComboBox_Loaded;
            Unloaded += ProfileComboBox_Unloaded;
            SelectionChanged += ProfileComboBox_SelectionChanged;
        }

        void ProfileComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient client = this;
            // The application must be open before LoadProfiles, which reads its exe name.
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
            LoadApplication();
            LoadProfiles();
        }

        void ProfileComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }
        void ProfileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection, with no added item, leaves _profile and
            // ProfileId as they were.
            if (e.AddedItems.Count > 0)
            {
                _profile = (NSProfile)e.AddedItems[0];
                ProfileId = _profile.ID;
                // _bUpdateUI is true only inside UpdateSelectedProfile. Without this check,
                // re-syncing the selection would write the same profile back to the application.
                if (!_bUpdateUI)
                {
                    INSProfile profile = null;
                    NahimicSettingsControl.s_NahimicSettings.OpenProfile(_profile.ID, out profile);
                    _application.SetProfile(profile);
                }
            }

            // Marks the routed SelectionChanged event handled so ancestors do not also process it.
            e.Handled = true;
        }

        private void LoadProfiles()
        {
            Profiles.Clear();
            NSProfile customProfile = null;

            String profileName = null;
            // The application's exe name doubles as the name of its custom profile.
            _application.GetExeName(ref profileName);


            int count = 0;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref count);

            bool bFoundCustom = false;
            for (int i = 0; i < count; ++i)
            {
                INSProfile profile = null;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref profile);

                string name = null;
                profile.GetName(out name);

                bool canBeDeleted = false;
                profile.CanBeDeleted(ref canBeDeleted);

                NSProfile item = new NSProfile(profile);
                // Deletable profiles are never listed directly. Only the first one whose name
                // equals the exe name is kept, as the custom entry.
                if (_bShowCustomOption && canBeDeleted)
                {
                    if (!bFoundCustom && profileName == name)
                    {
                        customProfile = item;
                        bFoundCustom = true;
                    }
                }
                else
                {
                    // Built-in names are swapped for their display strings and flagged IsCustom.
                    // Example: raw "Gaming" with GamingOptionString "Jeu" is listed as "Jeu",
                    // while an unknown name stays as it is.
                    switch (name)
                    {
                        case "Music":
                            if (!string.IsNullOrEmpty(MusicOptionString))
                            {
                                item.IsCustom = true;
                                item.Name = MusicOptionString;
                            }
                            break;
                        case "Movie":
                            if (!string.IsNullOrEmpty(MovieOptionString))
                            {
                                item.IsCustom = true;
                                item.Name = MovieOptionString;
                            }
                            break;
                        case "Gaming":
                            if (!string.IsNullOrEmpty(GamingOptionString))
                            {
                                item.IsCustom = true;
                                item.Name = GamingOptionString;
                            }
                            break;
                        case "Communication":
                            if (!string.IsNullOrEmpty(CommunicationOptionString))
                            {
                                item.IsCustom = true;
                                item.Name = CommunicationOptionString;
                            }
                            break;
                        default:
                            break;
                    }

                    Profiles.Add(item);
                }

            }
            // The custom entry is appended last, which OnCustomOptionStringChanged depends on.
            // When no profile matches the exe name, one is created under that name.
            if (_bShowCustomOption == true)
            {
                if (!bFoundCustom)
                {
                    INSProfile profile = null;
                    NahimicSettingsControl.s_NahimicSettings.AddProfile(profileName, ref profile);
                    customProfile = new NSProfile(profile);
                }
                customProfile.IsCustom = true;
                customProfile.Name = CustomOptionString;
                Profiles.Add(customProfile);

            }


            // Reassigning the same collection is harmless. The selection is then restored from the
            // application's active profile.
            ItemsSource = Profiles;
            UpdateSelectedProfile();

        }

        private void UpdateSelectedProfile()
        {
            // Without an application there is no active profile to select, so the list is left as
            // it is.
            if (_application == null)
                return;


            // Marks the SelectedItem assignments below as programmatic for
            // ProfileComboBox_SelectionChanged.
            _bUpdateUI = true;

            String exeName = null;

            INSProfile profile = null;
            // A fresh NSProfile is built for the active profile and renamed by the same rules as
            // in LoadProfiles, so its display name agrees with the listed item.
            _application.GetProfile(out profile);
            if (profile != null)
            {
                _profile = new NSProfile(profile);
                if (_bShowCustomOption)
                {
                    bool canBeDeleted = false;

                    string name;
                    _application.GetExeName(ref exeName);
                    profile.GetName(out name);
                    profile.CanBeDeleted(ref canBeDeleted);
                    // Custom detection matches LoadProfiles: the profile must be deletable and
                    // named exactly after the exe.
                    if (canBeDeleted && exeName == name)
                    {
                        _profile.IsCustom = true;
                        _profile.Name = CustomOptionString;
                    }
                }

                // A custom profile already renamed to CustomOptionString normally falls through to
                // default here. Built-in names get their display strings.
                switch (_profile.Name)
                {
                    case "Music":
                        if (!string.IsNullOrEmpty(MusicOptionString))
                        {
                            _profile.IsCustom = true;
                            _profile.Name = MusicOptionString;
                        }
                        break;
                    case "Movie":
                        if (!string.IsNullOrEmpty(MovieOptionString))
                        {
                            _profile.IsCustom = true;
                            _profile.Name = MovieOptionString;
                        }
                        break;
                    case "Gaming":
                        if (!string.IsNullOrEmpty(GamingOptionString))
                        {
                            _profile.IsCustom = true;
                            _profile.Name = GamingOptionString;
                        }
                        break;
                    case "Communication":
                        if (!string.IsNullOrEmpty(CommunicationOptionString))
                        {
                            _profile.IsCustom = true;
                            _profile.Name = CommunicationOptionString;
                        }
                        break;
                    default:
                        break;
                }

                SelectedItem = _profile;
            }
            else
            {
                // The application has no profile, so the selection is cleared.
                _profile = null;
                SelectedItem = null;
            }


            _bUpdateUI = false;
        }

        private void LoadApplication()
        {
            // An application opened earlier through ApplicationName is kept. Only when none is
            // open is the default application used.
            if (_application == null)
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out _application);
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }

        #region INSNotificationClient

        public void ApplicationChanged(Guid appId)
        {
            // Re-syncs the selection for any application's change, whatever appId is.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
              {
                  UpdateSelectedProfile();
              }));
        }

        public void ProfileAdded(Guid profileId)
        {

            // Rebuilds the list on the dispatcher so the custom entry and the renamed built-ins
            // reflect the new profile set.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                LoadProfiles();
                UpdateSelectedProfile();
            })
            );
        }

        public void ProfileRemoved(Guid profileId)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
             {
                 LoadProfiles();
                 UpdateSelectedProfile();
             })
             );

        }

        public void GlobalSettingChanged(ENahimicSetting value)
        {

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

        public void ApplicationSettingChanged(Guid appId, ENahimicSetting value)
        {

        }

        public void ApplicationStreamListChanged(Guid appId)
        {

        }

        public void ProfileChanged(Guid profileId)
        {

        }

        public void ProfileSettingChanged(Guid profileId, ENahimicSetting value)
        {
            // Forwards the profile ID and setting on the control's dispatcher thread. Without
            // subscribers nothing happens.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (SettingChanged != null)
                    SettingChanged(this, profileId, value);
            })
            );
        }
        #endregion  INSNotificationClient
    }
}
