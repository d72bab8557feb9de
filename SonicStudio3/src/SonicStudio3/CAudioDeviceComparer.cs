/*
 * Sorts audio devices by their name and description joined with a space, compared
 * case-insensitively after removing a localized phrase. The phrase is the
 * "InjectAPODeviceNameEnabled" resource with a leading space, looked up in the installed UI
 * culture and falling back to en-us. A null device sorts before any non-null one.
 */
using AudioDeviceManager;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SonicStudio3
{
    public class CAudioDeviceComparer : IComparer<AudioDeviceManager.AudioDevice>
    {
        public int Compare(AudioDevice x, AudioDevice y)
        {

            if (x == null && y == null){

                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            string sxAudioDeviceName = x.Name;
            string sxAudioDeviceDesc = x.Description;
            sxAudioDeviceName = sxAudioDeviceName + " " + sxAudioDeviceDesc;

            string syAudioDeviceName = y.Name;
            string syAudioDeviceDesc = y.Description;
            syAudioDeviceName = syAudioDeviceName + " " + syAudioDeviceDesc;
            CultureInfo cCurrentDataBaseCulture = System.Globalization.CultureInfo.InstalledUICulture;
            LanguageManager.Manager Manager = new LanguageManager.Manager();
            // The resource is looked up again on every comparison. If the installed culture has no
            // entry, the en-us value is used instead.
            string sSearchedValue = " " + (Manager.FindResource(cCurrentDataBaseCulture.Name, "InjectAPODeviceNameEnabled")?.ToString() ?? Manager.FindResource("en-us", "InjectAPODeviceNameEnabled").ToString());

            sxAudioDeviceName = sxAudioDeviceName.Replace(sSearchedValue, "");
            syAudioDeviceName = syAudioDeviceName.Replace(sSearchedValue, "");

            if (sxAudioDeviceName == null && syAudioDeviceName == null){


                return 0;
            }
            if (sxAudioDeviceName == null)
            {
                return -1;
            }
            if (syAudioDeviceName == null)
            {
                return 1;
            }
            // With the phrase removed, "Speakers X" and "speakers x" compare equal, so a device
            // and its marked variant sort together.
            return sxAudioDeviceName.ToUpper().CompareTo(syAudioDeviceName.ToUpper());
            
        }
    }
}
