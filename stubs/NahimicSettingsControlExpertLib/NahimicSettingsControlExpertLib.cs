// Stand-in for NahimicSettingsControlExpertLib, the maker's settings COM server (expert interface),
// which cannot be had here: an in-memory device whose store keeps each setting's value.
// Only the members DevicePresetsController calls.
using System.Collections.Generic;

namespace NahimicSettingsControlExpertLib
{
    public enum ENahimicSetting
    {
        esgEqualizerGainFloat31,
        esgEqualizerGainFloat62,
        esgEqualizerGainFloat125,
        esgEqualizerGainFloat250,
        esgEqualizerGainFloat500,
        esgEqualizerGainFloat1kHz,
        esgEqualizerGainFloat2kHz,
        esgEqualizerGainFloat4kHz,
        esgEqualizerGainFloat8kHz,
        esgEqualizerGainFloat16kHz,
        esgFrequencyEnabledState,
        esgDeviceOptimizationFilterFL,
        esgDeviceOptimizationFilterFR,
        esgDeviceOptimizationEnabledState
    }

    public struct FltArray
    {
        public float[] afArray;
        public int nCount;
    }

    public interface INSSetting
    {
        void GetFloatSetting(out float value);
        void SetFloatSetting(float value);
        void SetBoolSetting(bool value);
        void SetFltArraySetting(FltArray value);
    }

    public interface INSStore
    {
        void OpenSetting(ENahimicSetting setting, out INSSetting nsSetting);
    }

    public interface INSDevice
    {
        void OpenStore(out INSStore nsStore);
    }

    /// <summary>One setting of the device; Value holds what was last set (a float, bool or FltArray).</summary>
    public class NSSetting : INSSetting
    {
        public object Value;

        public void GetFloatSetting(out float value) { value = Value is float f ? f : 0f; }
        public void SetFloatSetting(float value) { Value = value; }
        public void SetBoolSetting(bool value) { Value = value; }
        public void SetFltArraySetting(FltArray value) { Value = value; }
    }

    /// <summary>The device's store: one setting object per ENahimicSetting, made on first open.</summary>
    public class NSDevice : INSDevice, INSStore
    {
        public readonly Dictionary<ENahimicSetting, NSSetting> Settings = new Dictionary<ENahimicSetting, NSSetting>();

        public void OpenStore(out INSStore nsStore) { nsStore = this; }

        public void OpenSetting(ENahimicSetting setting, out INSSetting nsSetting)
        {
            if (!Settings.TryGetValue(setting, out NSSetting found))
            {
                Settings[setting] = found = new NSSetting();
            }
            nsSetting = found;
        }
    }
}
