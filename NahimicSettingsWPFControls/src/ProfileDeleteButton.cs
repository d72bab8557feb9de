/*
 * Enables a delete button only while the profile named by ProfileId exists and reports that it can
 * be deleted. That state is refreshed only on Loaded and on ProfileId changes, both through
 * InternalUpdate. A click checks deletability again and then either raises DeleteRequested or,
 * when nobody subscribes, removes the profile at once. DeleteProfile repeats the same check before
 * removing.
 */
using NahimicSettingsControlLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NahimicSettingsWPFControls
{
    public class ProfileDeleteButton : Button
    {
        /// <summary>
        /// Guid.Empty by default. Every change re-evaluates IsEnabled.
        /// </summary>
        public static readonly DependencyProperty ProfileIdProperty = DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileDeleteButton),
            new PropertyMetadata(Guid.Empty, new PropertyChangedCallback(OnProfileIdChanged)));
        /// <summary>
        /// Carries the ID of the profile whose deletion was asked for.
        /// </summary>
        public class DeleteRequestEventArgs : EventArgs
        {
            public Guid ProfileId { get; set; }
            public DeleteRequestEventArgs(Guid profileId)
            {
                ProfileId = profileId;
            }
        }

        public event EventHandler<DeleteRequestEventArgs> DeleteRequested;

        public ProfileDeleteButton()
        {
            // Default caption, which callers can replace by setting Content.
            Content = "Delete";
            this.Click += ProfileDeleteButton_Click;
            this.Loaded += ProfileDeleteButton_Loaded;
        }


        void ProfileDeleteButton_Loaded(object sender, RoutedEventArgs e)
        {
            InternalUpdate();
        }

        private static void OnProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProfileDeleteButton)d).InternalUpdate();
        }

        void ProfileDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out profile);
            if (profile != null)
            {
                bool bResult = false;
                profile.CanBeDeleted(ref bResult);
                if (bResult)
                {
                    // Subscribers take over the decision and may call DeleteProfile later. Only
                    // when there are none is the profile removed directly.
                    if (DeleteRequested != null)
                        DeleteRequested(this, new DeleteRequestEventArgs(ProfileId));
                    else
                        DeleteProfile();
                }
            }
        }

        /// <summary>
        /// Checks CanBeDeleted again, so a call made after the state changed removes nothing.
        /// </summary>
        public void DeleteProfile()
        {
            INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out profile);
            if (profile != null)
            {
                bool bResult = false;
                profile.CanBeDeleted(ref bResult);
                if (bResult)
                {
                    NahimicSettingsControl.s_NahimicSettings.RemoveProfile(profile); 
                }
            }
        }

        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }

        /// <summary>
        /// Disabled when the ID opens no profile or the profile is not deletable, because bResult
        /// stays false in both cases.
        /// </summary>
        private void InternalUpdate()
        {
            NahimicSettingsControlLib.INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out profile);

            bool bResult = false; 

            if (profile != null)
                profile.CanBeDeleted(ref bResult);

            this.IsEnabled = bResult;
            
        }

    }
}
