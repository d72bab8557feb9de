/*
 * Moves preset values between DevicePreset objects and a device's settings store.
 * ApplySettingsToNSDevice writes a preset's ten EQ gains, EQ enabled flag, filter arrays and
 * optimization flag into the store. SaveToDevicePresetSetting goes the other way for a single EQ
 * gain: it reads the gain from the store and writes it into a stored preset. EQ_BAND_MAPPING links
 * each gain setting to its band and drives both directions.
 */
using System.Collections.Generic;
using NahimicSettingsControlExpertLib;

namespace DevicePresetsController
{
    public class NSDevicePresetMediator
    {
        /// <summary>
        /// EQ values are written before filters, using the one store opened here. The preset must
        /// hold a gain for every mapped band.
        /// </summary>
        public void ApplySettingsToNSDevice(INSDevice nsDevice, DevicePreset devicePreset)
        {
            nsDevice.OpenStore(out INSStore nsStore);

            ApplyEQSettings(nsStore, devicePreset);
            ApplyFiltersSettings(nsStore, devicePreset);
        }

        /// <summary>
        /// Only the ten EQ gain settings are accepted. Any other eSetting is absent from
        /// EQ_BAND_MAPPING, so the lookup throws KeyNotFoundException before the setting is opened.
        /// </summary>
        public void SaveToDevicePresetSetting(IDevicePresetSource devicePresetSrc, INSDevice nsDevice, ENahimicSetting eSetting)
        {
            nsDevice.OpenStore(out INSStore nsStore);

            var band = EQ_BAND_MAPPING[eSetting];

            nsStore.OpenSetting(eSetting, out INSSetting nsSetting);
            
            SaveSetting(devicePresetSrc, band, nsSetting);
        }

        /// <summary>
        /// Static and read-only, so all instances share it. ApplyEQSettings iterates it, so a band
        /// left out here is never sent to the device.
        /// </summary>
        private static readonly Dictionary<ENahimicSetting, EQBands> EQ_BAND_MAPPING = new Dictionary<ENahimicSetting, EQBands>
        {
            { ENahimicSetting.esgEqualizerGainFloat31, EQBands.EQ31Hz },
            { ENahimicSetting.esgEqualizerGainFloat62, EQBands.EQ62Hz },
            { ENahimicSetting.esgEqualizerGainFloat125, EQBands.EQ125Hz },
            { ENahimicSetting.esgEqualizerGainFloat250, EQBands.EQ250Hz },
            { ENahimicSetting.esgEqualizerGainFloat500, EQBands.EQ500Hz },
            { ENahimicSetting.esgEqualizerGainFloat1kHz, EQBands.EQ1kHz },
            { ENahimicSetting.esgEqualizerGainFloat2kHz, EQBands.EQ2kHz },
            { ENahimicSetting.esgEqualizerGainFloat4kHz, EQBands.EQ4kHz },
            { ENahimicSetting.esgEqualizerGainFloat8kHz, EQBands.EQ8kHz },
            { ENahimicSetting.esgEqualizerGainFloat16kHz, EQBands.EQ16kHz },
        };

        /// <summary>
        /// Does a read-modify-write of the whole preset: only the given band changes, and the rest
        /// is saved back as read. For example, a 1kHz store gain of 3.5 sets EQGains[EQ1kHz] to
        /// 3.5. If Read returns null, the indexer access throws NullReferenceException.
        /// </summary>
        private void SaveSetting(IDevicePresetSource devicePresetSrc,
            EQBands eqBand,
            INSSetting nsSetting)
        {
            DevicePreset devicePreset = devicePresetSrc.Read();

            nsSetting.GetFloatSetting(out float gain);
            devicePreset.EQGains[eqBand] = gain;

            // update the corresponding DevicePreset's EQ gain
            devicePresetSrc.Save(devicePreset);
        }

        private void ApplyEQSettings(INSStore nsStore,
            DevicePreset devicePreset)
        {
            foreach (var eSetting in EQ_BAND_MAPPING)
            {
                nsStore.OpenSetting(eSetting.Key, out INSSetting nsSetting);
                nsSetting.SetFloatSetting(devicePreset.EQGains[eSetting.Value]);
            }

            // The EQ enabled flag is written after all ten gains, taken from EQState.
            nsStore.OpenSetting(ENahimicSetting.esgFrequencyEnabledState, out INSSetting nsEnabledState);
            nsEnabledState.SetBoolSetting(devicePreset.EQState);
        }

        private void ApplyFiltersSettings(INSStore nsStore, DevicePreset devicePreset)
        {
            ApplyFilterSetting(nsStore, ENahimicSetting.esgDeviceOptimizationFilterFL, devicePreset.DeviceOptimizationFilterFL);
            ApplyFilterSetting(nsStore, ENahimicSetting.esgDeviceOptimizationFilterFR, devicePreset.DeviceOptimizationFilterFR);

            // The enabled flag is written even when one or both filter arrays were null and
            // skipped.
            nsStore.OpenSetting(ENahimicSetting.esgDeviceOptimizationEnabledState, out INSSetting doSetEnabledSetting);
            doSetEnabledSetting.SetBoolSetting(devicePreset.UseDeviceOptimizationFilter);
        }

        /// <summary>
        /// A null array leaves the device's filter setting as it was rather than clearing it.
        /// Otherwise the array and its length go into an FltArray.
        /// </summary>
        private void ApplyFilterSetting(INSStore nsStore, ENahimicSetting eSetting, float[] filterValues)
        {
            if (filterValues == null)
            {
                return;
            }

            nsStore.OpenSetting(eSetting, out INSSetting nsSetting);

            FltArray filter = new FltArray();
            filter.afArray = filterValues;
            filter.nCount = filterValues.Length;

            nsSetting.SetFltArraySetting(filter);
        }
    }
}
