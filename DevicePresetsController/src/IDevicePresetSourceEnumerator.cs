/*
 * Contract for listing preset sources, plus an event that hands listeners the source whose backing
 * data changed.
 */
using System.Collections.Generic;

namespace DevicePresetsController
{
    public delegate void DevicePresetSourceChangedEventHandler(IDevicePresetSource ChangedDevicePresetSource);

    public interface IDevicePresetSourceEnumerator
    {
        IEnumerable<IDevicePresetSource> GetDevicePresetSources();

        event DevicePresetSourceChangedEventHandler DevicePresetSourceChanged;
    }
}
