/*
 * Contract for reading and saving one stored device preset.
 */
namespace DevicePresetsController
{
    public interface IDevicePresetSource
    {
        DevicePreset Read();
        void Save(DevicePreset devicePreset);
    }
}
