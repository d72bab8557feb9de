/*
 * Binds a two-item On/Off combo box to a boolean engine setting and to a list of related settings
 * that follow it. On load the selection is taken from the primary setting, and only then is the
 * selection handler attached. A user pick writes the value to each setting in the list, updates
 * State and raises SelectionChanged. Engine notifications re-read the primary setting and move the
 * selection only when it differs, with SettingsHandler.IsMuted raised so that move is not written
 * back.
 */
using NahimicSettingsControlLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Interaction logic for NahimicSettingsOnOffComboBox.xaml
    /// </summary>
    [TemplatePart(Name = "PART_ComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_ComboBoxItem_On", Type = typeof(ComboBoxItem))]
    [TemplatePart(Name = "PART_ComboBoxItem_Off", Type = typeof(ComboBoxItem))]
    public partial class NahimicSettingsOnOffComboBox : SettingsUserControl
    {
        /// <summary>
        /// Raised after a selection change has been handled, including changes made by
        /// UpdateComboBox, with the combo box's sender and arguments.
        /// </summary>
        public event EventHandler SelectionChanged;
        // Register a dependency property
        //
        // Since the State property needs to have a value that is accessible within the schemas, 
        // it must be set using a dependency proprety.
        //
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
               "State",                  // Name of the property
               typeof(bool),       // Type of property
               typeof(NahimicSettingsOnOffComboBox));
        /// <summary>
        /// Holds the displayed choice: true when the On item is selected.
        /// </summary>
        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public NahimicSettingsOnOffComboBox()
        {
            InitializeComponent();
        }
        public NahimicSettingsOnOffComboBox(bool bExpertMode) : base(bExpertMode)
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Leaves the control inert, with no handler attached, when the primary setting is
            // missing or not boolean.
            if (!IsSettingValid)
            {
                return;
            }

            SettingsHandler.IsMuted = true;

            bool bValue;
            SettingsHandler.NSSetting.GetBoolSetting(out bValue);
            if (bValue)
            {
                PART_ComboBox.SelectedItem = PART_ComboBoxItem_On;
            }
            else
            {
                PART_ComboBox.SelectedItem = PART_ComboBoxItem_Off;
            }
            State = bValue;
            UpdateNSSetting();
            // Attached after the initial selection, so setting the selection above does not fire
            // the handler.
            PART_ComboBox.SelectionChanged += new SelectionChangedEventHandler(PART_ComboBox_SelectionChanged);

            SettingsHandler.IsMuted = false;
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }
            PART_ComboBox.SelectionChanged -= new SelectionChangedEventHandler(PART_ComboBox_SelectionChanged);
        }
        private void PART_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }
            UpdateNSSetting();
            // Updated even when IsMuted blocked the write, so State still follows selections made
            // by UpdateComboBox.
            State = ((PART_ComboBox.SelectedItem == PART_ComboBoxItem_On) ? true : false);
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }
        public override void Notify(ENahimicSetting eSetting)
        {
            if (!IsSettingValid)
            {
                return;
            }
            UpdateComboBox();
        }

        /// <summary>
        /// Valid only when the primary setting exists and reports the boolean type; the other
        /// settings in the list are not checked.
        /// </summary>
        private bool IsSettingValid
        {
            get
            {
                if (SettingsHandler.NSSetting == null)
                {
                    return false;
                }
                ENahimicSettingType eType;
                SettingsHandler.NSSetting.GetType(out eType);
                if (eType != ENahimicSettingType.NS_SETTING_TYPE_BOOL)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Pushes the displayed value to all settings in the list, writing only those that differ,
        /// so the linked settings end in one state. For example, with On selected and values true
        /// and false, only the second setting is written.
        /// </summary>
        private void UpdateNSSetting()
        {
            if (SettingsHandler.IsMuted)
            {
                return;
            }

            bool bValue = (PART_ComboBox.SelectedItem == PART_ComboBoxItem_On);

            // Make sure that all the settings (values) are correct (to avoid ambiguous states) :
            foreach (INSSetting nsSetting in SettingsHandler.NSSettingList)
            {
                bool bOldValue;
                nsSetting.GetBoolSetting(out bOldValue);
                if (bOldValue != bValue)
                {
                    nsSetting.SetBoolSetting(bValue);
                }
            }
        }
        /// <summary>
        /// Compares the displayed value with the primary setting and changes the selection only on
        /// a mismatch. IsMuted is raised around the change so the handler it triggers does not
        /// write back.
        /// </summary>
        private void UpdateComboBox()
        {
            bool bNewValue = (PART_ComboBox.SelectedItem == PART_ComboBoxItem_On);

            bool bValue;
            SettingsHandler.NSSetting.GetBoolSetting(out bValue);

            if (bNewValue != bValue)
            {
                SettingsHandler.IsMuted = true;
                if (bValue)
                {
                    PART_ComboBox.SelectedItem = PART_ComboBoxItem_On;
                }
                else
                {
                    PART_ComboBox.SelectedItem = PART_ComboBoxItem_Off;
                }
                SettingsHandler.IsMuted = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get the children and hookup events or setup whatever the template needs
            //
            // Since the individual parts are optional, we do a null check before assigning them.
            //
            ComboBox partComboBox = this.GetTemplateChild("PART_ComboBox") as ComboBox;
            if (partComboBox != null)
            {
                PART_ComboBox = partComboBox;
            }

            ComboBoxItem partComboBoxItem_On = this.GetTemplateChild("PART_ComboBoxItem_On") as ComboBoxItem;
            if (partComboBoxItem_On != null)
            {
                PART_ComboBoxItem_On = partComboBoxItem_On;
            }

            ComboBoxItem partComboBoxItem_Off = this.GetTemplateChild("PART_ComboBoxItem_Off") as ComboBoxItem;
            if (partComboBoxItem_Off != null)
            {
                PART_ComboBoxItem_Off = partComboBoxItem_Off;
            }
        }
    }
}
