/*
 * Contract for loading and saving a selection, plus a parameterless event signalling that the
 * stored selection changed.
 */
namespace DevicePresetsController
{
    public delegate void SelectionChangedEventHandler();

    public interface IDevicePresetSelectionSource
    {
        DevicePresetSelection Read();
        void Save(DevicePresetSelection presetSelection);

        event SelectionChangedEventHandler SelectionChanged;
    }
}
