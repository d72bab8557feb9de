using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// The settings server that every control of this library goes through. The program that uses
    /// the controls sets it before they load.
    /// </summary>
    public static class NahimicSettingsControl
    {
        public static INSControl s_NahimicSettings;
    }
}
