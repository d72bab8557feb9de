/*
 * Mirrors DevicePreset in a shape XmlSerializer can write under a DevicePreset root element. The
 * EQ gain dictionary becomes ten flat per-band properties. Each filter float array becomes a
 * Base64 string of its raw bytes. The preset XML source builds this model from a preset to save it
 * and calls GetDevicePreset after deserializing. The two conversions must therefore be changed
 * together when a field is added.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DevicePresetsController
{
    [XmlRoot("DevicePreset")]
    public class DevicePresetXMLModel
    {
        public Guid ID;

        public bool IsEditable
        { get; set; }

        public string Name;

        public List<FormFactor> SupportedFormFactors;

        public bool EQState
        { get; set; }

        /// <summary>
        /// There is one property per band because XmlSerializer cannot serialize a Dictionary. The
        /// element names come from these property names and form the file format.
        /// </summary>
        public float EQ31HzGainDB
        { get; set; }
        public float EQ62HzGainDB
        { get; set; }
        public float EQ125HzGainDB
        { get; set; }
        public float EQ250HzGainDB
        { get; set; }
        public float EQ500HzGainDB
        { get; set; }
        public float EQ1kHzGainDB
        { get; set; }
        public float EQ2kHzGainDB
        { get; set; }
        public float EQ4kHzGainDB
        { get; set; }
        public float EQ8kHzGainDB
        { get; set; }
        public float EQ16kHzGainDB
        { get; set; }

        public bool UseDeviceOptimizationFilter
        { get; set; }

        /// <summary>
        /// Holds the Base64 text of the filter's float bytes, four bytes per float. It is null when
        /// the preset has no filter, and then no element is written.
        /// </summary>
        public string DeviceOptimizationFilterFL;
        public string DeviceOptimizationFilterFR;

        /// <summary>
        /// Used by XmlSerializer when deserializing. Members missing from the file keep their
        /// defaults, such as gains of 0 and null filters.
        /// </summary>
        public DevicePresetXMLModel() {}

        /// <summary>
        /// All ten bands must be in EQGains or the indexer throws KeyNotFoundException. The
        /// SupportedFormFactors list is shared with the preset, not copied.
        /// </summary>
        public DevicePresetXMLModel(DevicePreset devicePreset)
        {
            ID = devicePreset.ID;
            Name = devicePreset.Name;
            IsEditable = devicePreset.IsEditable;

            SupportedFormFactors = devicePreset.SupportedFormFactors;

            EQ31HzGainDB = devicePreset.EQGains[EQBands.EQ31Hz];
            EQ62HzGainDB = devicePreset.EQGains[EQBands.EQ62Hz];
            EQ125HzGainDB = devicePreset.EQGains[EQBands.EQ125Hz];
            EQ250HzGainDB = devicePreset.EQGains[EQBands.EQ250Hz];
            EQ500HzGainDB = devicePreset.EQGains[EQBands.EQ500Hz];
            EQ1kHzGainDB = devicePreset.EQGains[EQBands.EQ1kHz];
            EQ2kHzGainDB = devicePreset.EQGains[EQBands.EQ2kHz];
            EQ4kHzGainDB = devicePreset.EQGains[EQBands.EQ4kHz];
            EQ8kHzGainDB = devicePreset.EQGains[EQBands.EQ8kHz];
            EQ16kHzGainDB = devicePreset.EQGains[EQBands.EQ16kHz];

            EQState = devicePreset.EQState;

            UseDeviceOptimizationFilter = devicePreset.UseDeviceOptimizationFilter;
            DeviceOptimizationFilterFL = ConvertFloatToBase64(devicePreset.DeviceOptimizationFilterFL);
            DeviceOptimizationFilterFR = ConvertFloatToBase64(devicePreset.DeviceOptimizationFilterFR);
        }

        /// <summary>
        /// Rebuilds the dictionary with all ten bands. Invalid Base64 in either filter makes
        /// Convert.FromBase64String throw FormatException out of this method.
        /// </summary>
        public DevicePreset GetDevicePreset()
        {
            return new DevicePreset
            {
                ID = ID,
                Name = Name,
                IsEditable = IsEditable,

                SupportedFormFactors = SupportedFormFactors,

                EQGains = new System.Collections.Generic.Dictionary<EQBands, float>
                {
                    { EQBands.EQ31Hz, EQ31HzGainDB },
                    { EQBands.EQ62Hz, EQ62HzGainDB },
                    { EQBands.EQ125Hz, EQ125HzGainDB },
                    { EQBands.EQ250Hz, EQ250HzGainDB },
                    { EQBands.EQ500Hz, EQ500HzGainDB },
                    { EQBands.EQ1kHz, EQ1kHzGainDB },
                    { EQBands.EQ2kHz, EQ2kHzGainDB },
                    { EQBands.EQ4kHz, EQ4kHzGainDB },
                    { EQBands.EQ8kHz, EQ8kHzGainDB },
                    { EQBands.EQ16kHz, EQ16kHzGainDB }
                },

                EQState = EQState,

                UseDeviceOptimizationFilter = UseDeviceOptimizationFilter,
                DeviceOptimizationFilterFL = ConvertBase64ToFloat(DeviceOptimizationFilterFL),
                DeviceOptimizationFilterFR = ConvertBase64ToFloat(DeviceOptimizationFilterFR)
            };
        }

        /// <summary>
        /// Null maps back to null, mirroring ConvertFloatToBase64, so a preset without a filter
        /// round-trips as null.
        /// </summary>
        private static float[] ConvertBase64ToFloat(string base64String)
        {
            if (base64String == null)
            {
                return null;
            }

            // We need to trim because spaces are added to the files when write serialized data
            base64String = base64String.Trim(new char[] { ' ', '\n', '\t' });

            var bytes = Convert.FromBase64String(base64String);
            // Each float takes four bytes, so 12 bytes give three floats. Bytes past a multiple of
            // four are dropped: 10 bytes give two floats.
            var floats = new float[bytes.Length / 4];
            for (int i = 0; i < floats.Length; i++)
                floats[i] = BitConverter.ToSingle(bytes, i * 4);

            return floats;
        }

        private static string ConvertFloatToBase64(float[] floats)
        {
            if (floats == null)
            {
                return null;
            }

            // BlockCopy and BitConverter.ToSingle both use the machine's byte order, so the two
            // conversions match on machines of the same endianness. Three floats become 12 bytes
            // and 16 Base64 characters.
            var bytes = new byte[floats.Length * 4];
            System.Buffer.BlockCopy(floats, 0, bytes, 0, bytes.Length);

            return Convert.ToBase64String(bytes);
        }
    }
}
