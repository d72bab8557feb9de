/*
 * Contract for listing the presets that apply to a given form factor.
 */
using System.Collections.Generic;

namespace DevicePresetsController
{
    public interface IDevicePresetEnumerator
    {
        IEnumerable<DevicePreset> GetDevicePresets(FormFactor formFactor);
    }
}
