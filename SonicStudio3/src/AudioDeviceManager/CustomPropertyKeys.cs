/*
 * Holds static read-only property keys for addressing values in audio device property stores. Each
 * key pairs a format GUID with a property id through NAudio's PropertyKey, apart from one entry
 * that is kept as a bare GUID.
 */
using NAudio.CoreAudioApi;
using System;
namespace AudioDeviceManager
{
    public static class CustomPropertyKeys
    {
        // for SonicStudio
        public static readonly Guid PKEY_AudioEngine_FilterName = new Guid(0x233164c8, 0x1b2c, 0x4c7d, 0xbc, 0x68, 0xb6, 0x71, 0x68, 0x7a, 0x25, 0x67);
        public static readonly PropertyKey PKEY_NahimicFormFactor = new PropertyKey(new Guid("BE8DB2AA-0E62-4E79-8279-992034e0308b"), 0);

        /// <summary>
        /// These two keys share one format GUID and differ only by property id, 6 versus 2.
        /// </summary>
        public static readonly PropertyKey PKEY_DeviceDescription = new PropertyKey(new Guid("b3f8fa53-0004-438e-9003-51a46e139bfc"), 6);
        public static readonly PropertyKey PKEY_DeviceHardwareId = new PropertyKey(new Guid("b3f8fa53-0004-438e-9003-51a46e139bfc"), 2);

        // Nahimic device file property key 
        public static readonly PropertyKey PKEY_NahimicDeviceProfileHpId = new PropertyKey(new Guid("1F6FECBA-CDE8-4894-B601-4DBC6AB57135"), 0);
        public static readonly PropertyKey PKEY_NahimicDeviceProfileSpkId = new PropertyKey(new Guid("1F6FECBA-CDE8-4894-B601-4DBC6AB57135"), 1);
        public static readonly PropertyKey PKEY_NahimicDeviceProfileInternalSpkId = new PropertyKey(new Guid("1F6FECBA-CDE8-4894-B601-4DBC6AB57135"), 2);
        public static readonly PropertyKey PKEY_AudioDeviceFriendlyName = new PropertyKey(new Guid("A45C254E-DF1C-4EFD-8020-67D146A850E0"), 2);

        public static readonly PropertyKey PKEY_IsAPOInstalled = new PropertyKey(new Guid("FE8E30BA-F942-4883-87D6-9B15533A84F0"), 10);
    }

}
