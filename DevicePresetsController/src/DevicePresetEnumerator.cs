/*
 * Reads every preset the injected source enumerator offers and keeps those listing the requested
 * form factor. The result is a fresh list in source order.
 */
using System.Collections.Generic;

namespace DevicePresetsController
{
    public class DevicePresetEnumerator : IDevicePresetEnumerator
    {
        private IDevicePresetSourceEnumerator _fileEnumerator;

        public DevicePresetEnumerator(IDevicePresetSourceEnumerator fileEnumerator)
        {
            _fileEnumerator = fileEnumerator;
        }

        public IEnumerable<DevicePreset> GetDevicePresets(FormFactor formFactor)
        {
            var presetSources = _fileEnumerator.GetDevicePresetSources();

            var devicePresets = new List<DevicePreset>();
            foreach (var presetSource in presetSources)
            {
                // A source is skipped silently if it throws, or if its Read returns null, since
                // the SupportedFormFactors access then throws. A preset with a null
                // SupportedFormFactors list is skipped the same way.
                try
                {
                    var devicePreset = presetSource.Read();
                    if (devicePreset.SupportedFormFactors.Contains(formFactor))
                    {
                        devicePresets.Add(devicePreset);
                    }
                }
                catch (System.Exception)
                {
                }
            }

            return devicePresets;
        }
    }
}
