using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace DeviceSupport
{
    /// <summary>
    /// The native device notification client: it holds the NotificationCallback through a GC
    /// handle and passes the device events on to it. Here the events come from
    /// AudioNotify.HeadsetNotifyThread, which reads them from the registry.
    /// </summary>
    internal struct NotificationClient
    {
        private IntPtr m_Callback;

        internal static unsafe NotificationClient* Create(NotificationCallback callback)
        {
            NotificationClient* client = (NotificationClient*)Marshal.AllocHGlobal(sizeof(NotificationClient));
            client->m_Callback = GCHandle.ToIntPtr(GCHandle.Alloc(callback));
            return client;
        }

        internal static unsafe void Release(NotificationClient* client)
        {
            GCHandle.FromIntPtr(client->m_Callback).Free();
            Marshal.FreeHGlobal((IntPtr)client);
        }

        private NotificationCallback Callback
        {
            get { return (NotificationCallback)GCHandle.FromIntPtr(m_Callback).Target; }
        }

        public void OnDeviceStateChanged(string device_id, EndpointDeviceState dwNewState)
        {
            Callback.DeviceStateChanged(device_id, dwNewState);
        }

        public void OnDeviceAdded(string device_id)
        {
            Callback.DeviceAdded(device_id);
        }

        public void OnDefaultDeviceChanged(string device_id)
        {
            Callback.DefaultDeviceChanged(device_id);
        }
    }

    /// <summary>
    /// Held by each AudioSupport query while its keys are open: the monitor of
    /// Registry.LocalMachine, which the watcher threads poll under. Mono's registry-in-files shares
    /// one entry between all open keys of a path, and closing one makes the others read as
    /// deleted, so no key may be open on two threads at once.
    /// </summary>
    internal struct RegistryLock : IDisposable
    {
        internal static RegistryLock Take()
        {
            Monitor.Enter(Microsoft.Win32.Registry.LocalMachine);
            return new RegistryLock();
        }

        public void Dispose()
        {
            Monitor.Exit(Microsoft.Win32.Registry.LocalMachine);
        }
    }

    public partial class AudioNotify
    {
        /// <summary>
        /// How long the watcher threads wait on m_StopThreadEvent between two reads of the
        /// registry: the head start TeardownRegistryNotification gives them.
        /// </summary>
        private const int kPollInterval = 50;

        private FormFactor m_FormFactor;
        private Hashtable m_EndpointStates;
        private string m_DefaultEndpoint;

        // Each poll, with the callbacks it makes, runs under lock (Registry.LocalMachine), as every
        // AudioSupport query does (RegistryLock).

        /// <summary>
        /// callback receives the notifications of endpoint_guid, a Render endpoint subkey name
        /// ("{guid}"), which RegistryPath returns. device_notifications registers the notification
        /// client and starts HeadsetNotifyThread: added endpoints, state changes and default
        /// changes of all render endpoints. registry_notifications starts RegNotifyThread: the
        /// form factor of endpoint_guid. With both false the object serves the queries only.
        /// </summary>
        public unsafe AudioNotify(NotificationCallback callback, string endpoint_guid, [MarshalAs(UnmanagedType.U1)] bool device_notifications, [MarshalAs(UnmanagedType.U1)] bool registry_notifications)
        {
            m_Callback = callback;
            m_RegPath = endpoint_guid;
            m_AudioSupport = new AudioSupport();
            m_StopThreadEvent = new ManualResetEvent(false);
            // What the watchers start from is read here, so every change after construction is
            // reported, however late their threads first run.
            if (device_notifications)
            {
                lock (Microsoft.Win32.Registry.LocalMachine)
                {
                    m_EndpointStates = ReadEndpointStates();
                    m_DefaultEndpoint = m_AudioSupport.GetDefaultEndpointGuid();
                }
                m_NotifyClient = NotificationClient.Create(callback);
                m_RegisteredWithMMDeviceEnumerator = true;
                SetupHeadsetDetection();
            }
            if (registry_notifications)
            {
                m_FormFactor = m_AudioSupport.GetEndpointFormFactor(m_RegPath);
                SetupRegistryNotification();
            }
        }

        /// <summary>
        /// Calls SpeakerTypeChangedInRegistry with the new form factor each time the watched
        /// endpoint's form factor property reads otherwise than at the previous poll.
        /// </summary>
        private void RegNotifyThread()
        {
            FormFactor formFactor = m_FormFactor;
            while (!m_StopThreadEvent.WaitOne(kPollInterval))
            {
                lock (Microsoft.Win32.Registry.LocalMachine)
                {
                    FormFactor current = m_AudioSupport.GetEndpointFormFactor(m_RegPath);
                    if (current != formFactor)
                    {
                        formFactor = current;
                        m_Callback.SpeakerTypeChangedInRegistry(m_RegPath, current);
                    }
                }
            }
        }

        /// <summary>
        /// Compares each poll's render endpoints with the previous one's: a new endpoint subkey is
        /// an added device, a changed DeviceState a state change, and a new default endpoint (see
        /// AudioSupport.GetDefaultEndpointGuid) a default change. A vanished subkey is dropped
        /// without a report.
        /// </summary>
        private unsafe void HeadsetNotifyThread()
        {
            Hashtable states = m_EndpointStates;
            string defaultEndpoint = m_DefaultEndpoint;
            while (!m_StopThreadEvent.WaitOne(kPollInterval))
            {
                lock (Microsoft.Win32.Registry.LocalMachine)
                {
                    Hashtable current = ReadEndpointStates();
                    foreach (DictionaryEntry entry in current)
                    {
                        if (!states.ContainsKey(entry.Key))
                        {
                            m_NotifyClient->OnDeviceAdded("{0.0.0.00000000}." + entry.Key);
                        }
                        else if (!states[entry.Key].Equals(entry.Value))
                        {
                            m_NotifyClient->OnDeviceStateChanged("{0.0.0.00000000}." + entry.Key, (EndpointDeviceState)entry.Value);
                        }
                    }
                    states = current;
                    string currentDefault = m_AudioSupport.GetDefaultEndpointGuid();
                    if (currentDefault != defaultEndpoint && currentDefault != "")
                    {
                        m_NotifyClient->OnDefaultDeviceChanged("{0.0.0.00000000}." + currentDefault);
                    }
                    defaultEndpoint = currentDefault;
                }
            }
        }

        /// <summary>
        /// Each Render endpoint subkey name with its DeviceState, 0 when the value is missing.
        /// </summary>
        private Hashtable ReadEndpointStates()
        {
            Hashtable states = new Hashtable();
            RegistryKey renderKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\Render", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues | System.Security.AccessControl.RegistryRights.EnumerateSubKeys);
            if (renderKey != null)
            {
                string[] subKeyNames = renderKey.GetSubKeyNames();
                int index = 0;
                if (0 < subKeyNames.Length)
                {
                    do
                    {
                        string endpointName = subKeyNames[index];
                        RegistryKey endpointKey = renderKey.OpenSubKey(endpointName, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                        if (endpointKey != null)
                        {
                            states[endpointName] = Convert.ToInt32(endpointKey.GetValue("DeviceState", 0));
                            endpointKey.Close();
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            return states;
        }

        /// <summary>
        /// Ends both watcher threads, then releases the notification client. A second call finds
        /// nothing left to release.
        /// </summary>
        private unsafe void ShutdownNotifications()
        {
            TeardownRegistryNotification();
            if (m_RegisteredWithMMDeviceEnumerator)
            {
                NotificationClient.Release(m_NotifyClient);
                m_NotifyClient = null;
                m_RegisteredWithMMDeviceEnumerator = false;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsDefaultEndpoint(string device_id)
        {
            return m_AudioSupport.IsDefaultEndpoint(device_id);
        }

        public string GetMMDevieIDFromApoEndpoint(string apo_reg_path)
        {
            return m_AudioSupport.GetMMDevieIDFromApoEndpoint(apo_reg_path);
        }

        public FormFactor GetEndpointFormFactorFromApoEpRegPath(string apo_reg_path)
        {
            return m_AudioSupport.GetEndpointFormFactorFromApoEpRegPath(apo_reg_path);
        }

        /// <summary>
        /// Makes sure the watched endpoint's APO key, where its settings are kept, exists: the path
        /// its APO path property names, or the same per-endpoint default that
        /// AudioSupport.GetEndpointGuidFromAPOEndpoint compares with.
        /// </summary>
        public void SetupConfigFiles()
        {
            string apoRegPath = "Software\\NORRELIX Labs\\APO\\" + m_RegPath;
            lock (Microsoft.Win32.Registry.LocalMachine)
            {
                RegistryKey propertiesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\Render\\" + m_RegPath + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                if (propertiesKey != null)
                {
                    apoRegPath = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", apoRegPath));
                    propertiesKey.Close();
                }
            }
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(apoRegPath).Close();
        }
    }
}
