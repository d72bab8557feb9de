/*
 * Loads a named XAML theme from this assembly into a resource dictionary and turns any load
 * failure into ThemeNotFoundException. LoadTheme builds the theme's relative path, and
 * LoadResources turns it into a pack URI and merges it.
 */
using System;
using System.Windows;

namespace AlleVel
{
    [Serializable()]
    public class ThemeNotFoundException : Exception
    {
        public ThemeNotFoundException() : base() { }
        public ThemeNotFoundException(string message) : base(message) { }
        public ThemeNotFoundException(string message, System.Exception inner) : base(message, inner) { }
    }

    static class AlleVel
    {
        /// <summary>
        /// Never returns false. Any load failure becomes a ThemeNotFoundException.
        /// </summary>
        public static bool LoadTheme(ResourceDictionary resources, string themeName)
        {
            try
            {
                // Example: "Briveria2Theme" gives "AlleVel/Briveria2Theme/Theme.xaml" inside this
                // assembly.
                LoadResources(resources, "AlleVel/" + themeName + "/Theme.xaml");
            }
            catch
            {
                // The caught exception is not passed as inner, so only the theme name reaches the
                // caller.
                throw new ThemeNotFoundException("Theme " + themeName + " not found");
            }
            return true;
        }

        private static void LoadResources(ResourceDictionary resources, string xamlResourceFile)
        {
            ResourceDictionary resDict = new ResourceDictionary();
            string AssemblyName = typeof(AlleVel).Assembly.GetName().Name;
            string uri = "pack://application:,,,/" + AssemblyName + ";component/";
            uri += xamlResourceFile;
            // Setting Source loads the XAML at once, so a missing file throws here, before
            // anything is merged.
            resDict.Source = new Uri(uri);
            resources.MergedDictionaries.Add(resDict);
        }
    }
}
