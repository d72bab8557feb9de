using System;
using System.Runtime.InteropServices;

namespace DeviceSupport
{
    /// <summary>
    /// What an AudioNotify reports to. device_id is a full render device ID,
    /// "{0.0.0.00000000}.{guid}"; reg_path is the endpoint GUID the AudioNotify watches.
    /// </summary>
    public interface NotificationCallback
    {
        void DefaultDeviceChanged(string device_id);
        void DeviceStateChanged(string device_id, EndpointDeviceState dwNewState);
        void DeviceAdded(string device_id);
        void OnSpeakerConfigurationChanged([MarshalAs(UnmanagedType.U1)] bool IsStereo, string device_id);
        void SpeakerTypeChangedInRegistry(string reg_path, FormFactor new_form_factor);
    }

    /// <summary>
    /// An endpoint's DeviceState as Windows keeps it. The DEVICE_STATE_ and DU names that mean the
    /// same share a value; a disabled endpoint (2) is reported as removed.
    /// </summary>
    public enum EndpointDeviceState
    {
        DEVICE_STATE_ACTIVE = 1,
        DUStateActive = 1,
        DURemoved = 2,
        DUNotPresent = 4,
        DUUnplugged = 8
    }

    /// <summary>
    /// The endpoint form factor property. 002 maps kSpeakers, kHEADSET and kHeadphone to its
    /// internal, external and headphone speaker types, 003 maps Internal, External and Basic to its
    /// Internal Stereo, External Stereo and Headphone modes, so those pairs share a value.
    /// </summary>
    public enum FormFactor
    {
        kSpeakers = 1,
        Internal = 1,
        kHeadphone = 3,
        Basic = 3,
        kHEADSET = 5,
        External = 5,
        kUnknown = 10,
        Unknown = 10
    }
}
