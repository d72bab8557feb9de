/*
 * Picks a WPF theme by matching the hardware IDs of installed devices, queried through WMI,
 * against a fixed list of ID fragments, and loads the first theme that matches. Devices are
 * checked in the order WMI returns them, and for each device the themes are tried in array order,
 * so earlier entries take priority. If nothing matches or the query throws, a default theme is
 * loaded instead.
 */
using System.Linq;
using System.Management;
using System.Windows;

namespace NhSMConfig
{
    class ThemeLoader
    {
        public static string tempFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\SS22.2.28";

        /// <summary>
        /// Order matters: the second pattern is a prefix of the first, so any ID matching the first
        /// entry also matches the second. Only placing the longer one first lets it be chosen.
        /// </summary>
        public static HardwareThemeAssociation[] ThemesAssociation =
        {
            new HardwareThemeAssociation(new string[] { @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0900&SUBSYS_10438653" }, "Briveria2Theme"),
            new HardwareThemeAssociation(new string[] { @"HDAUDIO\FUNC_01&VEN_10EC" }, "BriveriaROG2Theme")
        };

        public struct HardwareThemeAssociation
        {
            string[] HardwareIds;
            public string ThemeName;
            public HardwareThemeAssociation(string[] hardwareIds, string themeName)
            {
                HardwareIds = hardwareIds;
                ThemeName = themeName;
            }
            /// <summary>
            /// Case-insensitive substring test: the device ID matches if it contains any configured
            /// fragment anywhere, so an ID that extends the first fragment with more segments still
            /// selects that theme.
            /// </summary>
            public bool IsAssociated(string hardwareId)
            {
                for (int i = 0; i < HardwareIds.Count(); i++)
                {
                    if (hardwareId.ToLower().Contains(HardwareIds[i].ToLower()))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary> try get the theme associated with the running config, if not available take the default one </summary>
        public static void LoadAssociatedTheme(ResourceDictionary resources)
        {
            try
            {
                //Query the media devices Id
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"\root\cimv2", "Select * From Win32_PnPEntity WHERE ClassGuid='{4D36E96C-E325-11CE-BFC1-08002BE10318}'");
                if (searcher != null)
                {
                    //Browse to the Id list
                    using ManagementObjectCollection devices = searcher.Get();
                    foreach (ManagementObject device in devices)
                    {
                        //Get the current HardwareIds
                        string[] hardwareIds = (string[])device.GetPropertyValue("HardwareID");
                        // A device with no HardwareID array is skipped rather than failing the
                        // whole search.
                        if (hardwareIds == null)
                            continue;

                        for (int themeToCheck = 0; themeToCheck < ThemesAssociation.Count(); themeToCheck++)
                        {
                            for (int idToCheck = 0; idToCheck < hardwareIds.Count(); idToCheck++)
                            {
                                if (ThemesAssociation[themeToCheck].IsAssociated(hardwareIds[idToCheck]))
                                {
                                    //Load Theme
                                    AlleVel.AlleVel.LoadTheme(resources, ThemesAssociation[themeToCheck].ThemeName);
                                    return;
                                }    
                            }
                        }
                    }
                }

                // Reached when no device ID matched any entry.
                AlleVel.AlleVel.LoadTheme(resources, "BriveriaROG2Theme");
            }
            catch (System.Exception e)
            {
                // Failure is reported only on the console, and the same default theme is loaded as
                // in the no-match case. An exception thrown by a LoadTheme call inside the try
                // also lands here and triggers a second call.
                System.Console.WriteLine("Failed to detect the motherboard ID : \n" + e.Message);
                AlleVel.AlleVel.LoadTheme(resources, "BriveriaROG2Theme");
            }

        }
    }
}
