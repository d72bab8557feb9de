/*
 * Contract for saving a preset; the shown implementation overwrites every source whose stored
 * preset has the same ID.
 */
namespace DevicePresetsController
{
    internal interface IDevicePresetSaver
    {
        void Save(DevicePreset devicePreset);
    }
}
