/*
 * Reads and writes one preset XML file, with XmlSerializer handling the text and
 * DevicePresetXMLModel converting to and from DevicePreset.
 */
using System.IO;
using System.Xml.Serialization;

namespace DevicePresetsController
{
    public class DevicePresetXmlSource : IDevicePresetSource
    {
        private readonly string _filePath;

        public DevicePresetXmlSource(string filePath)
        {
            _filePath = filePath;
        }

        public DevicePreset Read()
        {
            // FileShare.ReadWrite lets the file open while another writer holds it. A missing file
            // throws from File.Open, outside the try, while parse or conversion errors return
            // null.
            using (FileStream file = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    var mySerializer = new XmlSerializer(typeof(DevicePresetXMLModel));
                    
                    DevicePresetXMLModel devicePresetXML = (DevicePresetXMLModel)mySerializer.Deserialize(file);
                    
                    return devicePresetXML?.GetDevicePreset();
                }
                catch
                {
                    return null;
                }
            }
        }

        public void Save(DevicePreset devicePreset)
        {
            // FileMode.Create replaces any existing content. Other readers may keep the file open
            // during the write, and exceptions reach the caller.
            using (FileStream stream = File.Open(_filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                var mySerializer = new XmlSerializer(typeof(DevicePresetXMLModel));
                mySerializer.Serialize(stream, new DevicePresetXMLModel(devicePreset));
                stream.Flush();
            }
        }
    }
}
