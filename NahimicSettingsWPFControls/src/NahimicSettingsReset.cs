/*
 * Resets every setting in the handler's list when its button is clicked, then raises Activated.
 * Whether the engine's own reset is used is decided once, on load, and only if every setting
 * reports it can be reset. Otherwise each boolean, float or long setting is written with the first
 * value its traits report, and settings of any other type are left alone.
 */
using NahimicSettingsControlLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Interaction logic for NahimicSettingsReset.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public partial class NahimicSettingsReset : SettingsUserControl
    {
        /// <summary>
        /// Computed on load, so a later change in whether a setting can be reset is seen only when
        /// the control loads again.
        /// </summary>
        private bool _canBeReset;
        public event EventHandler Activated;


        public NahimicSettingsReset()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PART_Button.Click += new RoutedEventHandler(PART_Button_Click);

            _canBeReset = CanBeReset();
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_Button.Click -= new RoutedEventHandler(PART_Button_Click);
        }

        /// <summary>
        /// ANDs the answers of all settings, and the non-short-circuit &amp; still queries each
        /// one. An empty list gives true, and one false among three settings gives false.
        /// </summary>
        private bool CanBeReset()
        {
            bool bRes = true;
            bool bCanBeReset;
            foreach (INSSetting nsSetting in SettingsHandler.NSSettingList)
            {
                nsSetting.CanBeReset(out bCanBeReset);
                bRes = bRes & bCanBeReset;
            }

            return bRes;
        }
        /// <summary>
        /// A single flag chooses the method for every setting, so if even one setting cannot be
        /// reset, the resettable ones are also written from their traits.
        /// </summary>
        private void PART_Button_Click(object sender, RoutedEventArgs e)
        {            
            ENahimicSettingType eType;

            foreach (INSSetting nsSetting in SettingsHandler.NSSettingList)
            {
                nsSetting.GetType(out eType);
                switch (eType)
                {
                    case ENahimicSettingType.NS_SETTING_TYPE_BOOL:
                        bool bValue;

                        if (_canBeReset)
                        {
                            nsSetting.Reset();
                        }
                        else
                        {
                            nsSetting.GetBoolTraits(out bValue);
                            nsSetting.SetBoolSetting(bValue);
                        }
                        break;
                    case ENahimicSettingType.NS_SETTING_TYPE_FLOAT:
                        float fValue, fMin, fMax;

                        if (_canBeReset)
                        {
                            nsSetting.Reset();
                        }
                        else
                        {
                            nsSetting.GetFloatTraits(out fValue, out fMin, out fMax);
                            nsSetting.SetFloatSetting(fValue);
                        }
                        break;
                    case ENahimicSettingType.NS_SETTING_TYPE_LONG:
                        int lValue, lMin, lMax;

                        if (_canBeReset)
                        {
                            nsSetting.Reset();
                        }
                        else
                        {
                            nsSetting.GetLongTraits(out lValue, out lMin, out lMax);
                            nsSetting.SetLongSetting(lValue);
                        }
                        break;
                }
            }
            // Raised once, after all settings have been processed, with the button's sender and
            // arguments.
            if (Activated != null)
            {
                Activated(sender, e);
            }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get the children and hookup events or setup whatever the template needs
            //
            // Since the individual parts are optional, we do a null check before assigning them.
            //
            Button partButton = this.GetTemplateChild("PART_Button") as Button;
            if (partButton != null)
            {
                PART_Button = partButton;
            }
        }
    }
}
