/*
 * Shows the equalizer presets of the render path or the capture path in a combo box, and keeps the
 * selection and the engine's current preset in step in both directions. Loading fills the list
 * from the engine when the control is not yet initialized, then queues a refresh. Unloading tears
 * down the notification timer and empties the list. A user's pick restarts a 200 ms one-shot timer
 * whose callback returns to the dispatcher to write the preset, and engine notifications restart a
 * separate 200 ms timer that queues a refresh. SettingsHandler.IsMuted is raised during refreshes
 * so programmatic selections are not written back, and IsBlind stays raised while a pick is
 * pending.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using System.Threading;


namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Interaction logic for EQPresetComboBox.xaml
    /// </summary>
    [TemplatePart(Name = "PART_EQPresetComboBox", Type = typeof(ComboBox))]
    public partial class EQPresetComboBox : SettingsUserControl
    {
        /// <summary>
        /// Backs the combo box items: the engine preset names in engine order, plus at most one
        /// trailing "Custom" entry added by UpdateComboBox.
        /// </summary>
        private EQPresetList eqPresetList;
        /// <summary>
        /// Index the "Custom" entry takes when present, equal to the number of engine presets read
        /// in Init; for example, five presets give 5, so "Custom" would be the sixth item.
        /// </summary>
        private int eqCustomIndex;
        /// <summary>
        /// One-shot timer that debounces Notify; it is created lazily and guarded by lock(this) in
        /// both Notify and Uninit.
        /// </summary>
        private System.Threading.Timer _delayedNotifyTimer;
        /// <summary>
        /// Set only when Init completes without a COMException and cleared by Uninit, so a failed
        /// Init is tried again on the next Loaded.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// One-shot timer that debounces user selections; it is created on the first pick and then
        /// reused by restarting its delay.
        /// </summary>
        private System.Threading.Timer _updateEqSettingsTimer;
        // Register a dependency property
        //
        // Since the CurrentEQProfile property needs to have a value that is accessible within the schemas, 
        // it must be set using a dependency proprety.
        //
        public static readonly DependencyProperty CurrentEQProfileProperty = DependencyProperty.Register(
               "CurrentEQProfile",                  // Name of the property
               typeof(String),       // Type of property
               typeof(EQPresetComboBox));
        public String CurrentEQProfile
        {
            get { return (string)GetValue(CurrentEQProfileProperty); }
            set { SetValue(CurrentEQProfileProperty, value); }
        }


        public static readonly DependencyProperty EqTypeProperty =
            DependencyProperty.Register("Type", typeof(EEqType), typeof(EQPresetComboBox),
            new PropertyMetadata(EEqType.Render));
        /// <summary>
        /// Chooses whether every engine call in this control goes to the render profile or to the
        /// capture settings; it defaults to Render.
        /// </summary>
        public EEqType EqType
        {
            get { return (EEqType)GetValue(EqTypeProperty); }
            set { SetValue(EqTypeProperty, value); }
        }
        public enum EEqType
        {
            Render = 0,
            Capture = 1
        }

        public EQPresetComboBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Init runs only while the control is not initialized, but the refresh runs on every load,
        /// so the selection shows the engine's current preset each time the control reappears.
        /// </summary>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized)
            {
                Init();
            }
            UpdateComboBox();
            
        }
        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                Uninit();
            }
        }
        /// <summary>
        /// This helper and the three after it branch on EqType the same way, calling the render
        /// profile or the capture settings, and return the value the engine writes to the out
        /// parameter.
        /// </summary>
        private int GetEqPresetCount()
        {
            int count = 0;
            if (EqType == EEqType.Render)
            {
                SettingsHandler.NSProfile.GetEqPresetCount(out count);
            }
            else
            {
                NahimicSettingsControl.s_NahimicSettings.GetCaptureEqPresetCount(out count);

            }
            return count;
        }
        private string GetEqPresetName(int index)
        {
            string strResult;
            if (EqType == EEqType.Render)
            {
                SettingsHandler.NSProfile.GetEqPresetName(index, out strResult);
            }
            else
            {
                NahimicSettingsControl.s_NahimicSettings.GetCaptureEqPresetName(index, out strResult);
            }
            return strResult;
        }
        /// <summary>
        /// A null result means no named preset is current, and UpdateComboBox treats that as the
        /// custom state.
        /// </summary>
        private string GetCurrentEqPreset()
        {
            string strResult;
            if (EqType == EEqType.Render)
            {
                SettingsHandler.NSProfile.GetCurrentEqPreset(out strResult);
            }
            else
            {
                NahimicSettingsControl.s_NahimicSettings.GetCurrentCaptureEqPreset(out strResult);
            }
            return strResult;
        }
        private void SetCurrentEqPreset(string name)
        {
            if (EqType == EEqType.Render)
            {
                SettingsHandler.NSProfile.SetCurrentEqPreset(name);
            }
            else
            {
                NahimicSettingsControl.s_NahimicSettings.SetCurrentCaptureEqPreset(name);

            }
        }
        /// <summary>
        /// Builds a fresh preset list, picks the ten custom setting entries for the current EqType,
        /// binds the list to the combo box and copies the engine's preset names into it in index
        /// order. A COMException leaves _isInitialized false, so the next Loaded retries.
        /// </summary>
        private void Init()
        {
            try
            {
                eqPresetList = new EQPresetList();

                if (EqType == EEqType.Render)
                { 
                    // Ten custom setting entries of the render path; the capture branch mirrors
                    // them with the capture entries.
                    NSettingList = new NahimicSettingEntryList{
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_0),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_1),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_2),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_3),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_4),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_5),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_6),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_7),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_8),
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CUSTOM_9)
            };
                }
                else
                {
                    NSettingList = new NahimicSettingEntryList {
                new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_0),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_1),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_2),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_3),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_4),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_5),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_6),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_7),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_8),
                        new NahimicSettingEntry(ENahimicSetting.NS_SETTING_CAPTURE_CUSTOM_9)
            };
                }

                // Rebinding is needed because each Init creates a new list object, and
                // OnApplyTemplate may have bound an earlier list or null.
                PART_EQPresetComboBox.ItemsSource = this.eqPresetList;
                PART_EQPresetComboBox.SelectionChanged -= new SelectionChangedEventHandler(this.PART_EQPresetComboBox_SelectionChanged);
                PART_EQPresetComboBox.SelectionChanged += new SelectionChangedEventHandler(this.PART_EQPresetComboBox_SelectionChanged);

                int count = GetEqPresetCount();

                for (int i = 0; i < count; i++)
                {
                    string name = GetEqPresetName(i);
                    eqPresetList.Add(name);
                }
                // Recorded before any "Custom" entry can be appended, so it marks the first slot
                // after the engine presets.
                eqCustomIndex = eqPresetList.Count();
                _isInitialized = true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
            }
        }
        /// <summary>
        /// Takes the same lock as Notify so a notification cannot create or restart the timer while
        /// it is being torn down.
        /// </summary>
        private void Uninit()
        {
            lock (this)
            {
                if (_delayedNotifyTimer != null)
                {
                    // A zero due time makes the timer fire once right away before it is disposed,
                    // and clearing the field lets the next Notify create a new timer.
                    _delayedNotifyTimer.Change(0, Timeout.Infinite);
                    _delayedNotifyTimer.Dispose();
                    _delayedNotifyTimer = null;
                }
            }
            // Emptying the list also drops any "Custom" entry; the next Init rebuilds the list
            // from the engine.
            eqPresetList.Clear();

            _isInitialized = false;
        }

        /// <summary>
        /// Changes made while IsMuted is raised are ignored, which keeps UpdateComboBox's own
        /// selection changes from being written back. Otherwise each pick restarts a 200 ms delay,
        /// so quick scrolling through the list writes only the last choice.
        /// </summary>
        private void PART_EQPresetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SettingsHandler.IsMuted)
            {
                return;
            }

            // IsBlind stays raised from the first pick until the delayed write has run on the
            // dispatcher.
            SettingsHandler.IsBlind = true;
            if (_updateEqSettingsTimer == null)
            {
                _updateEqSettingsTimer = new System.Threading.Timer(UpdateEqSettingsCallback, null, 200, Timeout.Infinite);
            }
            else
            {
                _updateEqSettingsTimer.Change(200, Timeout.Infinite);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread, so it posts the write to the control's dispatcher before
        /// touching the combo box, and clears IsBlind only after the write.
        /// </summary>
        private void UpdateEqSettingsCallback(Object obj)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                (Action)(() =>
                {
                    UpdateEqSettings();
                    SettingsHandler.IsBlind = false;
                }));
        }
        /// <summary>
        /// Writes the selected name to the engine. "Custom" is never written because it stands for
        /// a state with no named preset, and a null selection is skipped.
        /// </summary>
        private void UpdateEqSettings()
        {
            String presetName = (String)PART_EQPresetComboBox.SelectedItem;
            if (presetName == null)
            {
                return;
            }
            if (presetName!= "Custom")
            {
                SetCurrentEqPreset(presetName);
            }
        }
        /// <summary>
        /// Posts its work to the dispatcher because it is also reached from the notify timer's
        /// thread. It returns early when Init has not yet created the list.
        /// </summary>
        private void UpdateComboBox()
        {
            if (eqPresetList == null)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                (Action)(() =>
                {                    
                // IsMuted stays raised for the whole update, so every selection change made here
                // skips the write path in the selection handler.
                SettingsHandler.IsMuted = true;
                String presetName = GetCurrentEqPreset();

                if (presetName == null)
                {
                    // Appends "Custom" only if it is not already there. For example, with five
                    // presets and Count 5 it is added at index 5 and selected, while Count 6 means
                    // it already exists.
                    if (eqPresetList.Count <= eqCustomIndex)
                    {
                        eqPresetList.Add("Custom");
                        PART_EQPresetComboBox.SelectedIndex = eqCustomIndex;
                }
                    CurrentEQProfile = "Custom";
                }
                else
                {
                    PART_EQPresetComboBox.SelectedItem = presetName;
                    // Drops the trailing "Custom" entry once a named preset is current and
                    // "Custom" is not the selected item; for example, with five presets, Count 6
                    // and SelectedIndex 2, index 5 is removed.
                    if (eqPresetList.Count > eqCustomIndex && PART_EQPresetComboBox.SelectedIndex != eqCustomIndex)
                    {
                        eqPresetList.RemoveAt(eqCustomIndex);
                    }
                    // Holds the engine's preset name, or "Custom", for bindings in the control's
                    // styles.
                    CurrentEQProfile = presetName;
                }

                SettingsHandler.IsMuted = false;
                }));
        }

        /// <summary>
        /// Timer callback for Notify; it runs on a thread-pool thread, and its argument is not
        /// read.
        /// </summary>
        public void DelayedNotify(Object nullObject)
        {
                   UpdateComboBox();
        }
        /// <summary>
        /// Debounces engine notifications: each call within 200 ms of the previous one pushes the
        /// refresh back, so a burst yields one UpdateComboBox. The setting that changed is not
        /// examined.
        /// </summary>
        public override void Notify(ENahimicSetting eSetting)
        {
            lock (this)
            {
                if (_delayedNotifyTimer == null) 
                {
                    _delayedNotifyTimer = new System.Threading.Timer(DelayedNotify,null, 200, Timeout.Infinite);
                }
                else
                {
                    _delayedNotifyTimer.Change(200, Timeout.Infinite);
                }
            }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get the children and hookup events or setup whatever the template needs
            //
            // Since the individual parts are optional, we do a null check before assigning them.
            //
            ComboBox partComboBox = this.GetTemplateChild("PART_EQPresetComboBox") as ComboBox;
            // ItemsSource is assigned and the handler is attached here, and Init does both again
            // later; Init detaches the handler first, so it stays attached once.
            if (partComboBox != null)
            {
                PART_EQPresetComboBox = partComboBox;
                PART_EQPresetComboBox.ItemsSource = this.eqPresetList;
                PART_EQPresetComboBox.SelectionChanged += new SelectionChangedEventHandler(this.PART_EQPresetComboBox_SelectionChanged);
            }

        }
    }
    /// <summary>
    /// Observable collection of names, so the combo box sees the "Custom" entry appear and
    /// disappear.
    /// </summary>
    public class EQPresetList : ObservableCollection<String>
    {
      }
}
