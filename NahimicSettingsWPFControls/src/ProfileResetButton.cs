/*
 * Enables a reset button only while the profile named by ProfileId exists and reports that it can
 * be reset. The state is re-evaluated on Loaded and whenever ProfileId changes. A click checks
 * resettability again before resetting that profile.
 */
using NahimicSettingsControlLib;
using System;
using System.Windows;

namespace NahimicSettingsWPFControls
{
    public class ProfileResetButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// Guid.Empty by default. Each change refreshes IsEnabled.
        /// </summary>
        public static readonly DependencyProperty ProfileIdProperty = DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileResetButton),
            new PropertyMetadata(Guid.Empty, new PropertyChangedCallback(OnProfileIdChanged)));



        private static void OnProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProfileResetButton)d).InternalUpdate();
        }

        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }

        public ProfileResetButton()
            : base()
        {
            Click += ProfileResetButton_Click;
            Loaded += ProfileResetButton_Loaded;
        }

        void ProfileResetButton_Loaded(object sender, RoutedEventArgs e)
        {
            InternalUpdate();
        }

        /// <summary>
        /// Checks CanBeReset again at click time, so a profile that has become non-resettable is
        /// left untouched.
        /// </summary>
        void ProfileResetButton_Click(object sender, EventArgs e)
        {
            NahimicSettingsControlLib.INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out profile);
            if (profile != null)
            {
                bool bResult = false;
                profile.CanBeReset(ref bResult);
                if (bResult)
                {
                    profile.Reset();
                }
            }
        }

        /// <summary>
        /// bResult stays false when no profile opens, which disables the button.
        /// </summary>
        private void InternalUpdate()
        {
            NahimicSettingsControlLib.INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out profile);

            bool bResult = false;
            if (profile != null)
                profile.CanBeReset(ref bResult);

            this.IsEnabled = bResult;
        }


    }
}
