/*
 * Opens the "DeviceRoutingDataSystem" store on first use, along with its "Profiles" child store,
 * and keeps both in static fields so all callers share them. A single lock guards that setup, and
 * GetProfilesStore reaches the main store through GetMainStore. GlobalState reads and writes the
 * "bGlobalState" boolean in the profiles store.
 */
using System;
using DataSystem;


namespace SonicStudio3
{
    class DeviceRoutingDataSystem
    {
        /// <summary>
        /// GetProfilesStore calls GetMainStore while it already holds this lock, which works
        /// because C# locks are re-entrant on the same thread.
        /// </summary>
        static object _mutex = new object();

        static DataSystemEnumerator _dataSystemEnum;
        static IStore _dataSystem;
        static IStore _profilesStore;

        public static IStore GetMainStore()
        {
            lock (_mutex)
            {
                if (_dataSystemEnum == null)
                {
                    _dataSystemEnum = new DataSystemEnumerator();
                }
                if (_dataSystem == null)
                {
                    // If opening leaves the store null, the next line throws, and later calls try
                    // to open it again.
                    _dataSystemEnum.OpenDataSystem("DeviceRoutingDataSystem", ref _dataSystem);
                }
                if (_dataSystem == null)
                {
                    throw new InvalidOperationException("invalid parameter ! ");
                }
                return _dataSystem;
            }
        }

        public static IStore GetProfilesStore()
        {
            lock (_mutex)
            {
                if (_profilesStore == null)
                {
                    IItem item;
                    DeviceRoutingDataSystem.GetMainStore().GetStoreItem("Profiles", out item);
                    _profilesStore = (DataSystem.IStore)item;
                }
                if (_profilesStore == null)
                {
                    throw new InvalidOperationException("invalid parameter ! ");
                }
                return _profilesStore;
            }
        }

        public static bool GlobalState
        {
            get
            {
                IItem item;
                // Only the store lookup runs under the lock; the value read and write here do not.
                DeviceRoutingDataSystem.GetProfilesStore().GetValueItem("bGlobalState", out item);
                IValueBool valueItem = (IValueBool)item;
                bool data = false;
                valueItem.Get(out data);
                return data;
            }
            set
            {
                IItem item;
                DeviceRoutingDataSystem.GetProfilesStore().GetValueItem("bGlobalState", out item);
                ((IValueBool)item).Set(value);
            }
        }
    }
}
