/*
 * Adds and removes per-executable routing entries under the shared Profiles store.
 * CreateDataSystemEntry first checks that the executable exists and resolves a matching audio
 * endpoint. Only then does it create a "Profile" item and fill in its values. Deletion either
 * clears every profile or enumerates them and deletes those whose paths match.
 */
using System;
using System.Linq;
using DataSystem;
using NAudio.CoreAudioApi;

namespace SonicStudio3
{
    class DeviceRoutingLoadSave
    {

        /// <summary>
        /// Returns false, writing nothing, when the executable is missing or no endpoint matches.
        /// Returns true once every value has been written.
        /// </summary>
        public static bool CreateDataSystemEntry(DeviceRoutingSetting profile)
        {
            IItem item = null;
            if (!ExeDataHelper.Exists(profile.FullPath))
            {
                return false;
            }
            bool isHwEndpoint = false;
            string mmDeviceId = "";
            // With an empty Hwid, Type 0 or 10 and GeoLocation 0 or 7, the entry is accepted
            // without searching devices, and szMMDeviceId is stored as an empty string.
            if (string.IsNullOrEmpty(profile.Hwid)
                && (profile.Type == 0 || profile.Type == 10)
                && (profile.GeoLocation == 0 || profile.GeoLocation == 7))
            {
                isHwEndpoint = true;
            }
            else
            {
                MMDeviceEnumerator deviceEnumerator = new MMDeviceEnumerator();
                // The search includes disabled, absent and unplugged endpoints, so a rule can be
                // made for a device that is not currently active. The first endpoint matching
                // Hwid, type and location wins.
                foreach (MMDevice device in deviceEnumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.All,
                    DeviceState.Active | DeviceState.Disabled | DeviceState.NotPresent | DeviceState.Unplugged))
                {
                    // A device whose properties cannot be read is skipped rather than aborting the
                    // search.
                    try
                    {
                        if (AudioDeviceManager.AudioDevice.GetHardwareId(device) == profile.Hwid && ((int)AudioDeviceManager.AudioDevice.GetAudioType(device) == profile.Type) && ((int)AudioDeviceManager.AudioDevice.GetGeoLocation(device) == profile.GeoLocation))
                        {
                            isHwEndpoint = true;
                            mmDeviceId = device.ID;
                            break;
                        }
                    }
                    catch (Exception){ }
                    
                }
            }
            

            if (!isHwEndpoint)
            {
                return false;
            }

            DeviceRoutingDataSystem.GetProfilesStore().CreateItem("Profile", ref item);
            IStore profileStore = (IStore)item;
            IItem idItem;
            profileStore.GetValueItem("ID", out idItem);
            IValueGuid valueItem = (IValueGuid)idItem;
            // A new Guid is made on each call, so calling twice for the same executable creates
            // two separate profile entries.
            Guid id = Guid.NewGuid();
            valueItem.Set(id);
            IItem exePathItem;
            profileStore.GetValueItem("szExeFullPath", out exePathItem);
            ((IValueString)exePathItem).Set(profile.FullPath);
            IItem mmDeviceIdItem;
            profileStore.GetValueItem("szMMDeviceId", out mmDeviceIdItem);
            ((IValueString)mmDeviceIdItem).Set(mmDeviceId);
            IItem exeNameItem;
            profileStore.GetValueItem("szExeName", out exeNameItem);
            ((IValueString)exeNameItem).Set(profile.Name);
            // When PackagePath is null, szPckgPath is left at whatever default the new item has.
            if (profile.PackagePath != null)
            {
                IItem packagePathItem;
                profileStore.GetValueItem("szPckgPath", out packagePathItem);
                ((IValueString)packagePathItem).Set(profile.PackagePath);
            }
            IItem stateItem;
            profileStore.GetValueItem("bState", out stateItem);
            ((IValueBool)stateItem).Set(profile.State);
            IItem isCreatedItem;
            profileStore.GetValueItem("bIsCreated", out isCreatedItem);
            ((IValueBool)isCreatedItem).Set(true);
            return true;
        }

        public static void DeleteProfilesDataSystemStore()
        {
            IStore profileStore = DeviceRoutingDataSystem.GetProfilesStore();
            try
            {
                IItem profIt;
                // The first child is fetched again after each delete, so the loop runs until the
                // store reports no "Profile[0]". Any exception ends it silently and can leave some
                // profiles in place.
                profileStore.GetStoreItem("Profile[0]", out profIt);
                while (profIt != null)
                {
                    profIt.Delete();
                    profileStore.GetStoreItem("Profile[0]", out profIt);
                }
            }
            catch (Exception) { }
        }

        public static void DeleteProfileDataSystemStore(DeviceRoutingSetting profile)
        {
            // Errors during enumeration are swallowed, so profiles deleted before a failure stay
            // deleted.
            IStore profileStore = DeviceRoutingDataSystem.GetProfilesStore();
            try
            {

                DataSystem.IItemEnumTargetCom enumTarget = DeviceRoutingProfileEnumerator.CreateEnumerator((string path) =>
                {
                    DeviceRoutingProfile curProfile = new DeviceRoutingProfile(path);
                    // Matching is a case-insensitive substring test, so one call can delete
                    // several rules whose paths contain the given path. A stored rule without a
                    // package path is matched on its full path alone.
                    if ((curProfile.FullPath.ToLower().Contains(profile.FullPath.ToLower()) || (profile.PackagePath != null && curProfile.PackagePath != null && curProfile.PackagePath.ToLower().Contains(profile.PackagePath.ToLower()))))
                    {
                        ((IItem)curProfile.ProfileStore).Delete();
                        return true;
                    }
                    return false;
                });
                // The enumeration is started with an empty Guid and flag 0, and the callback above
                // is invoked once per stored profile path.
                Guid guid = Guid.Empty;
                profileStore.EnumItems(ref enumTarget, 0, ref guid);
            }
            catch (Exception) { }
        }
    }
}
