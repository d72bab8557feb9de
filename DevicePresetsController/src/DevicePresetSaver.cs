namespace DevicePresetsController
{
    internal class DevicePresetSaver : IDevicePresetSaver
    {
        private IDevicePresetSourceEnumerator _sourceEnumerator;

        public DevicePresetSaver(IDevicePresetSourceEnumerator sourceEnumerator)
        {
            _sourceEnumerator = sourceEnumerator;
        }

        /// <summary>
        /// Writes the preset into every source whose stored preset has the same ID; if none match,
        /// nothing is written and no error is raised.
        /// </summary>
        public void Save(DevicePreset newDevicePreset)
        {
            foreach(var item in _sourceEnumerator.GetDevicePresetSources())
            {
                // Each source is read once per save to compare IDs; one that holds no preset is
                // skipped.
                if(item.Read()?.ID == newDevicePreset.ID)
                {
                    item.Save(newDevicePreset);
                }
            }
        }
    }
}
