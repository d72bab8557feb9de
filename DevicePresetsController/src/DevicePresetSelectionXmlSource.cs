/*
 * Keeps one audio device's preset selection in its own XML file, seeded once from a shared
 * template file. Listeners are notified when that file is created or changed. Read falls back to a
 * selection of all Guid.Empty whenever the file is absent or unreadable. Save overwrites the file
 * with the serialized model.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace DevicePresetsController
{
    public class DevicePresetSelectionXmlSource : IDevicePresetSelectionSource
    {
        private readonly string _filePath;
        private readonly FileSystemWatcher _fileWatcher;

        public event SelectionChangedEventHandler SelectionChanged;

        public DevicePresetSelectionXmlSource(string genericFilePath, string specificFolderPath, string audioDeviceID)
        {
            // Empty strings are rejected too, through the same ArgumentNullException.
            if (string.IsNullOrEmpty(genericFilePath)
                || string.IsNullOrEmpty(specificFolderPath)
                || string.IsNullOrEmpty(audioDeviceID))
            {
                throw new ArgumentNullException();
            }

            // This is plain concatenation, so specificFolderPath must end with a separator: folder
            // "sel\" and ID "dev1" give "sel\dev1.xml", while "sel" would give "seldev1.xml".
            string deviceSelectionFilePath = specificFolderPath + audioDeviceID + ".xml";

            // The template is copied only when it exists and the device file does not, so an
            // existing per-device file is never overwritten. Without a template, the file stays
            // absent until Save.
            if (File.Exists(genericFilePath) && !File.Exists(deviceSelectionFilePath))
            {
                File.Copy(genericFilePath, deviceSelectionFilePath);
            }

            _filePath = deviceSelectionFilePath;
            // The watcher covers the whole directory, so events for other files arrive and are
            // filtered in the handler. Created is wired because the file may first appear after
            // construction.
            _fileWatcher = new FileSystemWatcher(Path.GetDirectoryName(_filePath));
            _fileWatcher.EnableRaisingEvents = true;
            _fileWatcher.Changed += new FileSystemEventHandler(FileWatcher_Changed);
            _fileWatcher.Created += new FileSystemEventHandler(FileWatcher_Changed);
        }

        private void FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Full paths are compared ignoring case, so only this device's file raises
            // SelectionChanged. A Save through this object can raise it as well.
            if (String.Compare(Path.GetFullPath(e.FullPath), Path.GetFullPath(_filePath), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                if (SelectionChanged != null)
                {
                    SelectionChanged.Invoke();
                }
            }
        }

        public DevicePresetSelection Read()
        {
            if (File.Exists(_filePath))
            {
                try
                {
                    // The whole file is read as text before deserializing. An IO or XML error, or
                    // a model with no Selection list, lands in the catch and yields the default
                    // selection.
                    using (StreamReader file = File.OpenText(_filePath))
                    {
                        var mySerializer = new XmlSerializer(typeof(DevicePresetSelectionXMLModel));
                        DevicePresetSelectionXMLModel presetSelXml = (DevicePresetSelectionXMLModel)mySerializer.Deserialize(new StringReader(file.ReadToEnd()));

                        DevicePresetSelection devicePresetSelection = presetSelXml?.GetDevicePresetSelection();

                        if (devicePresetSelection != null)
                        {
                            return devicePresetSelection;
                        }
                    }
                }
                catch {}
            }

            return new DevicePresetSelection();
        }

        public void Save(DevicePresetSelection presetSelection)
        {
            // FileMode.Create truncates or creates the file, so the new XML fully replaces the old
            // selection. Exceptions here reach the caller.
            using (FileStream stream = File.Open(_filePath, FileMode.Create))
            {
                var mySerializer = new XmlSerializer(typeof(DevicePresetSelectionXMLModel));
                mySerializer.Serialize(stream, new DevicePresetSelectionXMLModel(presetSelection));
                stream.Flush();
            }
        }
    }
}
