/*
 * Declares a default-device change callback and an interface that sets, reads and notifies AEC
 * state.
 */
namespace SonicStudio3
{
    public delegate void DefaultDeviceChangedHandler(string defaultDeviceId, string defaultDeviceHWID, bool isCompatible);

    interface IAECFx : System.ComponentModel.INotifyPropertyChanged
    {
        void SetAECState(bool bActivate);
        bool GetAECState();
    }

}
