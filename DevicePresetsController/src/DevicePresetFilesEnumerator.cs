/*
 * Exposes each .xml file in one folder as a preset source and reports file changes there.
 * GetDevicePresetSources rescans the folder on every call. The watcher started in the constructor
 * raises DevicePresetSourceChanged with a new source for the changed path.
 */
using System.Collections.Generic;
using System.IO;

namespace DevicePresetsController
{
    public class DevicePresetFilesEnumerator : IDevicePresetSourceEnumerator
    {
        private string _folderPath;
        private FileSystemWatcher _fileWatcher;

        public DevicePresetFilesEnumerator(string folderPath)
        {
            _folderPath = folderPath;
            _fileWatcher = new FileSystemWatcher(folderPath);
            _fileWatcher.EnableRaisingEvents = true;
            // Watching starts at construction, and only Changed is wired, so created, deleted or
            // renamed files raise nothing here.
            _fileWatcher.Changed += new FileSystemEventHandler(FileWatcher_Changed);
        }

        public event DevicePresetSourceChangedEventHandler DevicePresetSourceChanged;

        public IEnumerable<IDevicePresetSource> GetDevicePresetSources()
        {
            // Files are not opened here, so read and parse errors only surface later in each
            // source's Read.
            var files = Directory.GetFiles(_folderPath, "*.xml");
            var presets = new List<IDevicePresetSource>();
            foreach (var file in files)
            {
                var xmlSource = new DevicePresetXmlSource(file);
                presets.Add(xmlSource);
            }

            return presets;
        }

        private void FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (DevicePresetSourceChanged != null)
            {
                // The watcher has no filter, so a change to any file in the folder, .xml or not,
                // produces a source here.
                DevicePresetSourceChanged.Invoke(new DevicePresetXmlSource(e.FullPath));
            }
        }
    }
}
