/*
 * Reads render audio endpoint data from the system registry and runs two watcher threads.
 * AudioNotify starts its registry and headset watchers on their own threads. Each thread enters
 * through a static method that casts the thread argument back to the instance. Teardown sets a
 * ManualResetEvent, waits briefly, and joins both threads, and only then does disposal release the
 * AudioSupport object and the event. AudioSupport scans the subkeys of MMDevices\Audio\Render
 * under LocalMachine and reads each endpoint's Properties values; most queries follow the ,0
 * property value to an APO key, where a non-empty DLL path value counts as an installed APO. Each
 * method that opens keys itself first takes RegistryLock and holds it until it returns, and only
 * IsVendorID keeps answers between calls, in a nested map.
 */
using cliext;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Security.Principal;
using System.Runtime.ExceptionServices;
using Microsoft.Win32;

namespace DeviceSupport
{
    public partial class AudioNotify : IDisposable
    {
        private bool m_RegisteredWithMMDeviceEnumerator;
        private unsafe NotificationClient* m_NotifyClient;
        private NotificationCallback m_Callback;
        /// <summary>
        /// Exposed read-only through RegistryPath.
        /// </summary>
        private string m_RegPath;
        /// <summary>
        /// Owned by this object. ReleaseResources disposes it and sets it to null, after
        /// ShutdownNotifications has run.
        /// </summary>
        private AudioSupport m_AudioSupport;
        /// <summary>
        /// Stored by SetupHeadsetDetection so TeardownRegistryNotification can Join this thread.
        /// </summary>
        private Thread m_HeadsetNotifyThread;
        /// <summary>
        /// Stored by SetupRegistryNotification so TeardownRegistryNotification can Join this
        /// thread.
        /// </summary>
        private Thread m_RegNotifyThread;
        /// <summary>
        /// Signalled by TeardownRegistryNotification as the stop request, then disposed and set to
        /// null in ReleaseResources. A ManualResetEvent stays signalled until reset, so one Set
        /// reaches every waiter.
        /// </summary>
        private ManualResetEvent m_StopThreadEvent;

        /// <summary>
        /// Read-only view of m_RegPath; there is no setter, so the value can only change inside
        /// this class.
        /// </summary>
        public string RegistryPath
        {
            get { return m_RegPath; }
        }

        /// <summary>
        /// Starts the headset watcher and passes this object as the thread argument, which
        /// sHeadsetNotifyThread casts back. The field is stored before Start, so a teardown that
        /// follows finds the thread to join. A new Thread is a foreground thread by default, so it
        /// keeps the process alive until it returns.
        /// </summary>
        private void SetupHeadsetDetection()
        {
            Thread thread = new Thread(sHeadsetNotifyThread);
            m_HeadsetNotifyThread = thread;
            thread.Start(this);
        }


        /// <summary>
        /// Starts the registry watcher the same way as SetupHeadsetDetection: the field is stored
        /// first, then the thread starts with this object as its argument, which sRegNotifyThread
        /// casts back.
        /// </summary>
        private void SetupRegistryNotification()
        {
            Thread thread = new Thread(sRegNotifyThread);
            m_RegNotifyThread = thread;
            thread.Start(this);
        }



        /// <summary>
        /// Stops both watcher threads and waits for them to exit. The stop event is signalled first
        /// so any thread waiting on it can return before Join blocks here.
        /// </summary>
        private void TeardownRegistryNotification()
        {
            // This field is null once ReleaseResources has run. In that case the signal and the
            // pause are skipped and only the joins remain.
            if (m_StopThreadEvent != null)
            {
                // Set leaves the event signalled, so a watcher that checks it after this point
                // still sees the stop.
                m_StopThreadEvent.Set();
                // Gives the watcher threads a short head start after the signal before the joins
                // begin.
                Module1.Sleep(kPollInterval);
            }
            // Each thread field is checked because either setup method may not have run, leaving
            // its field null.
            if (m_RegNotifyThread != null)
            {
                // Join has no timeout, so teardown blocks here until the registry thread returns,
                // however long that takes.
                m_RegNotifyThread.Join();
            }
            if (m_HeadsetNotifyThread != null)
            {
                m_HeadsetNotifyThread.Join();
            }
        }

        /// <summary>
        /// Thread entry points must be static with an object parameter, so the instance arrives in
        /// obj and the call is forwarded to it.
        /// </summary>
        private static void sRegNotifyThread(object obj)
        {
            // The cast throws InvalidCastException for anything that is not an AudioNotify. Both
            // setup methods pass this object.
            AudioNotify notify = (AudioNotify)obj;
            notify.RegNotifyThread();
        }

        /// <summary>
        /// Same forwarding as sRegNotifyThread, for the headset watcher started by
        /// SetupHeadsetDetection.
        /// </summary>
        private static void sHeadsetNotifyThread(object obj)
        {
            AudioNotify notify = (AudioNotify)obj;
            notify.HeadsetNotifyThread();
        }

        /// <summary>
        /// The disposing flag is ignored, so ReleaseResources runs on either path.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            ReleaseResources();
        }

        /// <summary>
        /// Public entry for disposal. SuppressFinalize tells the runtime not to finalize this
        /// object once cleanup has run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Order matters: notifications are shut down before the support object and stop event they
        /// may use are disposed. Fields are nulled so a second Dispose finds nothing left to
        /// release.
        /// </summary>
        private void ReleaseResources()
        {
            // If this call throws, nothing below runs, and both fields keep their objects.
            ShutdownNotifications();
            IDisposable audioSupport;
            if ((audioSupport = (m_AudioSupport as IDisposable)) != null)
            {
                audioSupport.Dispose();
            }
            m_AudioSupport = null;
            IDisposable stopEvent;
            if ((stopEvent = (m_StopThreadEvent as IDisposable)) != null)
            {
                stopEvent.Dispose();
            }
            m_StopThreadEvent = null;
        }
    }

    /// <summary>
    /// Answers questions about render endpoints by reading the Render key and, through it, the APO
    /// keys that endpoint Properties values point to. The only state it keeps is the vendor_id_map
    /// cache that IsVendorID uses.
    /// </summary>
    public class AudioSupport : IDisposable
    {
        /// <summary>
        /// IsVendorID's cache maps an APO path to an inner table, which maps a vendor id to the
        /// bool last computed for that pair. No method here removes entries; the whole map goes
        /// away when this object is disposed.
        /// </summary>
        private cliext.ApoPathMap vendor_id_map;
        public AudioSupport()
        {
            // Created here and released in ReleaseResources. It is the only resource this class
            // owns.
            vendor_id_map = new cliext.ApoPathMap();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // disposing is ignored here, as in AudioNotify: cleanup runs on either path.
            ReleaseResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the map when it implements IDisposable and then sets the field to null, so a
        /// second call does nothing.
        /// </summary>
        private void ReleaseResources()
        {
            IDisposable disposable = vendor_id_map as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            vendor_id_map = null;
        }

        /// <summary>
        /// Returns the Render endpoint subkey name whose APO path matches apo_reg_path, ignoring
        /// case, or "" if none matches or the Render key cannot be opened.
        /// </summary>
        public string GetEndpointGuidFromAPOEndpoint(string apo_reg_path)
        {
            // Stays "" unless an endpoint matches. GetMMDevieIDFromApoEndpoint tests for exactly
            // "".
            string result = "";
            using RegistryLock registryLock = RegistryLock.Take();
            // OpenSubKey returns null when the key does not exist, and the method then returns "".
            // Only query and enumerate rights are requested.
            RegistryKey renderKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\Render", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues | System.Security.AccessControl.RegistryRights.EnumerateSubKeys);
            if (renderKey != null)
            {
                string[] subKeyNames = renderKey.GetSubKeyNames();
                int index = 0;
                // A do-while loop runs its body once before testing, so this length check keeps an
                // empty subkey list from being indexed.
                if (0 < subKeyNames.Length)
                {
                    do
                    {
                        string endpointName = subKeyNames[index];
                        // An endpoint without a Properties subkey is skipped and cannot match.
                        RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                        if (propertiesKey != null)
                        {
                            // An endpoint without the path value is compared against this
                            // per-endpoint default instead, so a caller passing that default
                            // string still matches.
                            string defaultPath = "Software\\NORRELIX Labs\\APO\\" + endpointName;
                            string apoRegPath = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", defaultPath));
                            // string.Compare with ignoreCase true returns 0 for equal text in any
                            // case, so "SOFTWARE\A" matches "Software\a".
                            if (string.Compare(apoRegPath, apo_reg_path, true) == 0)
                            {
                                result = endpointName;
                            }
                            propertiesKey.Close();
                        }
                        // Stops at the first match, so when several endpoints share a path the
                        // first one enumerated wins.
                        if (result != "")
                        {
                            break;
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            return result;
        }

        /// <summary>
        /// Reads the current mode stored as binary under the APO key and decodes it as UTF-8;
        /// a mode stored as a string is returned as it is. Returns "" when the key or value is missing.
        /// </summary>
        public string GetCurrentModeFromAPOEndpoint(string apo_reg_path)
        {
            string result = "";
            using RegistryLock registryLock = RegistryLock.Take();
            // apo_reg_path is taken relative to LocalMachine. If the key cannot be opened, the
            // method returns "".
            RegistryKey apoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(apo_reg_path, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
            if (apoKey != null)
            {
                object obj = apoKey.GetValue("NorrelixApoCurrOpMode", "");
                // The default "" is returned when the value is absent, so this test tells a
                // missing value apart. A value that is not binary makes bytes null here.
                if (obj != null && obj.ToString() != "")
                {
                    byte[] bytes = obj as byte[];
                    // A binary value of length zero passes the test above, because ToString on a
                    // byte array is not empty, and GetString then turns it into "".
                    result = bytes != null ? Encoding.UTF8.GetString(bytes) : obj.ToString();
                }
                apoKey.Close();
            }
            return result;
        }

        /// <summary>
        /// MarshalAs U1 marshals the bool return as a single byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsVendorID(string apo_reg_path, string vendor_id)
        {
            // Only the registry scan sets this to true; a cache hit returns before it is used.
            bool result = false;
            // find returns the end position when apo_reg_path has no entry yet; the comparison
            // below detects that.
            cliext.ApoPathIterator apoEntry = vendor_id_map.find(apo_reg_path);
            cliext.ApoPathIterator apoEnd = new cliext.ApoPathIterator();
            // A map iterator whose node is the head sentinel is the end position, so this builds
            // end() to compare the find result against.
            apoEnd._Mynode = vendor_id_map._Myhead;
            if (!apoEntry.equal_to(ref apoEnd))
            {
                // second holds the inner table for this path, which maps each vendor id seen so
                // far to its cached answer.
                cliext.VendorIdTable vendorTable = apoEntry._Mynode._Value.second;
                cliext.VendorIdIterator vendorEntry = vendorTable.find(vendor_id);
                cliext.VendorIdIterator vendorEnd = new cliext.VendorIdIterator();
                vendorEnd._Mynode = vendorTable._Myhead;
                if (!vendorEntry.equal_to(ref vendorEnd))
                {
                    // A cached answer, true or false, is returned without taking RegistryLock or
                    // reading the registry.
                    return vendorEntry._Mynode._Value.second;
                }
            }
            else
            {
                // Creates the inner table the first time a path is seen, so the indexed store
                // below always finds a table.
                vendor_id_map[apo_reg_path] = new cliext.VendorIdTable();
            }
            using RegistryLock registryLock = RegistryLock.Take();
            // Reached on a cache miss of either kind: the path was unknown and its table was just
            // created, or the path was known but this vendor_id was not. The lock is taken only
            // here, so cache lookups run without it.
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
                        RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                        if (propertiesKey != null)
                        {
                            // Every value name of the Properties key is checked, not only the APO
                            // path value.
                            string[] valueNames = propertiesKey.GetValueNames();
                            int valueIndex = 0;
                            if (0 < valueNames.Length)
                            {
                                do
                                {
                                    string name = valueNames[valueIndex];
                                    // Matches when any string-typed property value of any endpoint
                                    // contains vendor_id as a substring, ignoring case. Endpoints
                                    // are not limited to the one for apo_reg_path.
                                    if (propertiesKey.GetValueKind(name) == RegistryValueKind.String
                                        && propertiesKey.GetValue(name).ToString().IndexOf(vendor_id, StringComparison.InvariantCultureIgnoreCase) != -1)
                                    {
                                        // Example: vendor_id "ab" is found in a value "XAB1" at
                                        // index 1, so the scan stops with true. An empty vendor_id
                                        // is found at index 0 of any string value, so any endpoint
                                        // with a string value matches.
                                        result = true;
                                        // Leaves only the value loop. The endpoint loop is left by
                                        // the test that follows Close.
                                        break;
                                    }
                                    valueIndex++;
                                }
                                while (valueIndex < valueNames.Length);
                            }
                            // Closed before the outer break, so no Properties key stays open after
                            // a match.
                            propertiesKey.Close();
                            if (result)
                            {
                                break;
                            }
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            // Stores the result whether true or false; a later call with the same pair returns it
            // without reading the registry.
            vendor_id_map[apo_reg_path][vendor_id] = result;
            return result;
        }

        /// <summary>
        /// Returns the APO path of the first endpoint whose APO key has a non-empty DLL path value,
        /// or null if there is none.
        /// </summary>
        public string IsDTSAPOInstalledonAnyEndpointAndReturnApoRegPath()
        {
            using RegistryLock registryLock = RegistryLock.Take();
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
                        RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                        if (propertiesKey != null)
                        {
                            // The ,0 value names the APO key that is opened below, relative to
                            // LocalMachine.
                            string apoRegPath = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", ""));
                            string apoValue = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},2", ""));
                            // Convert.ToString on the "" defaults gives "" rather than null, so in
                            // practice this check passes; an empty path then opens the
                            // LocalMachine root.
                            if (apoRegPath != null && apoValue != null)
                            {
                                RegistryKey apoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(apoRegPath, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                                if (apoKey != null)
                                {
                                    // A non-empty DLL path value marks an installed APO. A missing
                                    // value defaults to "" and fails the test.
                                    if (Convert.ToString(apoKey.GetValue("NorrelixApoTechDllPath", "")) != "")
                                    {
                                        // Every open key is closed before the early return,
                                        // because the shared close calls below are skipped.
                                        apoKey.Close();
                                        propertiesKey.Close();
                                        renderKey.Close();
                                        // Returns at the first hit in enumeration order, so with
                                        // several installed endpoints only the first one's path is
                                        // reported.
                                        return apoRegPath;
                                    }
                                    apoKey.Close();
                                }
                            }
                            propertiesKey.Close();
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            // null, not "", means no match here, unlike
            // GetDTSAPOEnpointApoRegPathInstalledOnAnotherMMDevice, which returns String.Empty.
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsAPOInstalledonMMDevice(string endpointGuid)
        {
            // Stays false unless the named endpoint's APO key has a non-empty DLL path value.
            bool installed = false;
            using RegistryLock registryLock = RegistryLock.Take();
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
                        // Only the endpoint whose name equals endpointGuid, ignoring case, is
                        // examined; the others are skipped without opening any key.
                        if (string.Compare(endpointName, endpointGuid, true) == 0)
                        {
                            RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                            if (propertiesKey != null)
                            {
                                string apoRegPath = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", ""));
                                string apoValue = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},2", ""));
                                if (apoRegPath != null && apoValue != null)
                                {
                                    RegistryKey apoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(apoRegPath, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                                    if (apoKey != null)
                                    {
                                        // Comparing against "" while ignoring case is the same
                                        // test as != "" elsewhere, because only the empty string
                                        // compares equal to "".
                                        if (string.Compare(Convert.ToString(apoKey.GetValue("NorrelixApoTechDllPath", "")), "", true) != 0)
                                        {
                                            installed = true;
                                        }
                                        apoKey.Close();
                                    }
                                }
                                propertiesKey.Close();
                            }
                            // Registry subkey names are unique without regard to case, so after
                            // the one matching name no later subkey can match. The loop goes on
                            // only when that endpoint showed no APO.
                            if (installed)
                            {
                                break;
                            }
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            return installed;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsDTSAPOInstalledOnAnotherMMDevice(string device_id)
        {
            // Becomes true as soon as one endpoint other than device_id's has an installed APO.
            bool installed = false;
            using RegistryLock registryLock = RegistryLock.Take();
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
                        // Skips every endpoint whose name occurs within device_id, compared
                        // case-sensitively. Example: for device_id "{0.0.0.00000000}.{abc}", the
                        // subkey "{abc}" is skipped and every other endpoint is checked.
                        if (device_id.IndexOf(endpointName) == -1)
                        {
                            RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                            if (propertiesKey != null)
                            {
                                string apoRegPath = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", ""));
                                string apoValue = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},2", ""));
                                if (apoRegPath != null && apoValue != null)
                                {
                                    RegistryKey apoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(apoRegPath, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                                    if (apoKey != null)
                                    {
                                        // The same installed-APO test as in the other scans: a
                                        // non-empty DLL path value under the APO key.
                                        if (Convert.ToString(apoKey.GetValue("NorrelixApoTechDllPath", "")) != "")
                                        {
                                            installed = true;
                                        }
                                        apoKey.Close();
                                    }
                                }
                                propertiesKey.Close();
                            }
                            // The first other endpoint found ends the scan. The answer does not
                            // depend on how many more there are.
                            if (installed)
                            {
                                break;
                            }
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            return installed;
        }

        /// <summary>
        /// Same scan as the method above, but returns the first matching APO path, or String.Empty
        /// if there is none.
        /// </summary>
        public string GetDTSAPOEnpointApoRegPathInstalledOnAnotherMMDevice(string device_id)
        {
            using RegistryLock registryLock = RegistryLock.Take();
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
                        // The same case-sensitive exclusion of device_id's own endpoint as in
                        // IsDTSAPOInstalledOnAnotherMMDevice.
                        if (device_id.IndexOf(endpointName) == -1)
                        {
                            RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                            if (propertiesKey != null)
                            {
                                string apoRegPath = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", ""));
                                string apoValue = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},2", ""));
                                if (apoRegPath != null && apoValue != null)
                                {
                                    RegistryKey apoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(apoRegPath, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                                    if (apoKey != null)
                                    {
                                        if (Convert.ToString(apoKey.GetValue("NorrelixApoTechDllPath", "")) != "")
                                        {
                                            // All three keys are closed here, because the return
                                            // skips the shared Close calls further down.
                                            apoKey.Close();
                                            propertiesKey.Close();
                                            renderKey.Close();
                                            return apoRegPath;
                                        }
                                        apoKey.Close();
                                    }
                                }
                                propertiesKey.Close();
                            }
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            // An empty string, not null, means no other endpoint has an installed APO.
            return String.Empty;
        }

        /// <summary>
        /// Counts endpoints, not distinct APO paths. Two endpoints pointing to one APO key are
        /// counted twice.
        /// </summary>
        public int GetNumberofEndpointsRALMEDEXApoInstalled()
        {
            // Starts at zero, so a missing Render key or an empty subkey list gives 0.
            int result = 0;
            using RegistryLock registryLock = RegistryLock.Take();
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
                        RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                        if (propertiesKey != null)
                        {
                            string apoRegPath = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", ""));
                            string apoValue = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},2", ""));
                            if (apoRegPath != null && apoValue != null)
                            {
                                RegistryKey apoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(apoRegPath, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                                if (apoKey != null)
                                {
                                    // An endpoint whose APO key is missing, or whose DLL path
                                    // value is empty, adds nothing to the count.
                                    if (Convert.ToString(apoKey.GetValue("NorrelixApoTechDllPath", "")) != "")
                                    {
                                        result++;
                                    }
                                    apoKey.Close();
                                }
                            }
                            propertiesKey.Close();
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            return result;
        }

        /// <summary>
        /// Builds a list terminated by semicolons, such as "A;B;" for two hits. Returns null, not
        /// "", when there are none, since += on null begins from "".
        /// </summary>
        public string GetAllRALMEDEXApoEndpointsApoRegPaths()
        {
            // Starts as null and stays null unless at least one path is appended below.
            string paths = null;
            using RegistryLock registryLock = RegistryLock.Take();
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
                        RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                        if (propertiesKey != null)
                        {
                            string apoRegPath = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", ""));
                            string apoValue = Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},2", ""));
                            if (apoRegPath != null && apoValue != null)
                            {
                                RegistryKey apoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(apoRegPath, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                                if (apoKey != null)
                                {
                                    if (Convert.ToString(apoKey.GetValue("NorrelixApoTechDllPath", "")) != "")
                                    {
                                        // Duplicates are kept, so a path shared by endpoints
                                        // appears once per endpoint.
                                        paths += apoRegPath;
                                        // Each path gets its own trailing separator, so splitting
                                        // the result on ';' leaves an empty last entry.
                                        paths += ";";
                                    }
                                    apoKey.Close();
                                }
                            }
                            propertiesKey.Close();
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            return paths;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsRTKCodec(string device_id)
        {
            // Stays false unless the Properties value of an endpoint contained in device_id
            // converts to "256".
            bool result = false;
            using RegistryLock registryLock = RegistryLock.Take();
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
                        // Compares case-sensitively, unlike the exact-name test used in
                        // IsAPOInstalledonMMDevice.
                        if (device_id.IndexOf(endpointName) != -1)
                        {
                            RegistryKey propertiesKey = renderKey.OpenSubKey(endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                            if (propertiesKey != null)
                            {
                                // The default 0 becomes "0", which never equals "256"; a DWORD 256
                                // becomes "256" and matches. Ignoring case has no effect on
                                // digits.
                                if (string.Compare(Convert.ToString(propertiesKey.GetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},4", 0)), "256", true) == 0)
                                {
                                    result = true;
                                }
                                propertiesKey.Close();
                            }
                            // A match ends the scan. When a contained endpoint does not match, the
                            // scan goes on, so a later endpoint contained in device_id can still
                            // match.
                            if (result)
                            {
                                break;
                            }
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            return result;
        }

        /// <summary>
        /// The full render device ID, "{0.0.0.00000000}.{guid}", of the endpoint that
        /// GetEndpointGuidFromAPOEndpoint finds for apo_reg_path, or "" when it finds none.
        /// </summary>
        public string GetMMDevieIDFromApoEndpoint(string apo_reg_path)
        {
            // Example: if the matching endpoint subkey is "{x}", the result is
            // "{0.0.0.00000000}.{x}".
            string endpointName = GetEndpointGuidFromAPOEndpoint(apo_reg_path);
            if (endpointName == "")
            {
                // Returning early keeps the prefix off a failed lookup, so callers can test for ""
                // alone.
                return "";
            }
            return "{0.0.0.00000000}." + endpointName;
        }

        /// <summary>
        /// A failed lookup passes "" on, which GetEndpointFormFactor maps to kUnknown without
        /// opening any key.
        /// </summary>
        public FormFactor GetEndpointFormFactorFromApoEpRegPath(string apo_reg_path)
        {
            return GetEndpointFormFactor(GetEndpointGuidFromAPOEndpoint(apo_reg_path));
        }

        /// <summary>
        /// Reads the form factor property of the Render endpoint subkey endpointName. kUnknown when
        /// the name is "" or the key or value is missing.
        /// </summary>
        internal FormFactor GetEndpointFormFactor(string endpointName)
        {
            FormFactor result = FormFactor.kUnknown;
            if (endpointName != "")
            {
                using RegistryLock registryLock = RegistryLock.Take();
                // Opens the endpoint's Properties key directly by its full path instead of
                // enumerating Render.
                RegistryKey propertiesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\Render\\" + endpointName + "\\Properties", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                if (propertiesKey != null)
                {
                    // The default is the kUnknown number, so a missing value gives kUnknown. A
                    // cast from int to an enum never fails, so numbers without a named member pass
                    // through unchanged.
                    result = (FormFactor)Convert.ToInt32(propertiesKey.GetValue("{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0", (int)FormFactor.kUnknown));
                    propertiesKey.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the DeviceState of the first endpoint whose name device_id contains, ignoring
        /// case, so a full device ID and a bare "{guid}" both work. DUNotPresent when none matches.
        /// </summary>
        public EndpointDeviceState GetDeviceStatus(string device_id)
        {
            // Remains DUNotPresent when Render is missing or no subkey name occurs in device_id.
            EndpointDeviceState result = EndpointDeviceState.DUNotPresent;
            using RegistryLock registryLock = RegistryLock.Take();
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
                        // Example: device_id "{0.0.0.00000000}.{ABC}" contains the subkey name
                        // "{abc}" when case is ignored, so that endpoint is read.
                        if (device_id.IndexOf(endpointName, StringComparison.InvariantCultureIgnoreCase) != -1)
                        {
                            // DeviceState is read from the endpoint key itself, not from its
                            // Properties subkey.
                            RegistryKey endpointKey = renderKey.OpenSubKey(endpointName, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
                            if (endpointKey != null)
                            {
                                // A missing DeviceState value yields DUNotPresent through the
                                // default.
                                result = (EndpointDeviceState)Convert.ToInt32(endpointKey.GetValue("DeviceState", (int)EndpointDeviceState.DUNotPresent));
                                endpointKey.Close();
                            }
                            // The loop ends at the first contained name even when its key cannot
                            // be opened, and DUNotPresent is left in that case.
                            break;
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            return result;
        }

        /// <summary>
        /// True when device_id, a full device ID or a bare "{guid}", contains the name of the
        /// default endpoint, ignoring case.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsDefaultEndpoint(string device_id)
        {
            string defaultEndpoint = GetDefaultEndpointGuid();
            // The "" test must come first, because IndexOf("") returns 0 for any string and would
            // report a match when there is no default endpoint. Every call scans the registry
            // again through GetDefaultEndpointGuid; nothing is cached.
            return defaultEndpoint != "" && device_id.IndexOf(defaultEndpoint, StringComparison.InvariantCultureIgnoreCase) != -1;
        }

        /// <summary>
        /// The default render endpoint is the active one that was made default last: the one whose
        /// "Role:0" value, a SYSTEMTIME, is the latest. Returns its subkey name, or "" if no active
        /// endpoint has the value.
        /// </summary>
        internal string GetDefaultEndpointGuid()
        {
            string result = "";
            // -1 is below any computed time, which cannot be negative because every word is read
            // unsigned. The first endpoint that qualifies therefore always replaces it.
            long latest = -1;
            using RegistryLock registryLock = RegistryLock.Take();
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
                            // The as-cast gives null when Role:0 is missing or not binary. The 16
                            // bytes required are the eight 2-byte words read below.
                            byte[] role = endpointKey.GetValue("Role:0") as byte[];
                            if (role != null && role.Length >= 16
                                && Convert.ToInt32(endpointKey.GetValue("DeviceState", 0)) == (int)EndpointDeviceState.DUStateActive)
                            {
                                // The SYSTEMTIME words are year, month, day of week, day, hour,
                                // minute, second and milliseconds; all but the day of week are
                                // read into one number that grows with the time.
                                long time = BitConverter.ToUInt16(role, 0);
                                // Example: after a year Y, month 3, day 5, hour 6, minute 7,
                                // second 8 and milliseconds 9 give Y followed by the decimal
                                // digits 03 05 06 07 08 009. A valid field stays below its
                                // multiplier, so it never carries into an earlier field. Year
                                // 65535 gives about 6.6e17, which fits in a long.
                                for (int word = 1; word < 8; word++)
                                {
                                    if (word != 2)
                                    {
                                        time = time * (word == 7 ? 1000 : 100) + BitConverter.ToUInt16(role, word * 2);
                                    }
                                }
                                // The comparison is strict, so on equal times the endpoint
                                // enumerated first is kept.
                                if (time > latest)
                                {
                                    latest = time;
                                    result = endpointName;
                                }
                            }
                            // Closed on every path, whether or not the endpoint qualified.
                            endpointKey.Close();
                        }
                        index++;
                    }
                    while (index < subKeyNames.Length);
                }
                renderKey.Close();
            }
            // The subkey name alone is returned. IsDefaultEndpoint finds it inside a full device
            // ID with a case-insensitive contains test.
            return result;
        }
    }
}
