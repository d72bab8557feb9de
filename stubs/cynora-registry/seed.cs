// Seeds the registry that 003 (cynora) runs on here: a stand-in for the machine's audio endpoints
// and the APO keys that the MelveVel stand-in reads (layout: stubs/MelveVel/MelveVel.cs).
// Run with Mono's C# shell, MONO_REGISTRY_PATH pointing at the folder to seed:
//   MONO_REGISTRY_PATH=/tmp/cynora-registry csharp stubs/cynora-registry/seed.cs
// Two render endpoints carry the APO: {...0001} internal speakers (the default device) and
// {...0002} headphones. No mode is saved yet under APO GUI, so the service applies the config defaults.
// Every mode starts with the APO off (APOEnable 0); the service turns it on in the mode it applies.
using System.Text;
using Microsoft.Win32;

var render = @"Software\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\";
var modes = new[] { "UAPO3-Baseline", "UAPO3-Surround", "UAPO3-3D" };
var speakers = new[] { "UAPO3-Internal Stereo", "UAPO3-Headphone", "UAPO3-External Stereo" };
foreach (var endpoint in new[] { new { Guid = "{00000000-0000-0000-0000-000000000001}", FormFactor = 1, Speaker = "UAPO3-Internal Stereo" },
                               new { Guid = "{00000000-0000-0000-0000-000000000002}", FormFactor = 3, Speaker = "UAPO3-Headphone" } })
{
    var apo = @"Software\NORRELIX Labs\APO\" + endpoint.Guid;
    using (var key = Registry.LocalMachine.CreateSubKey(render + endpoint.Guid))
    {
        key.SetValue("DeviceState", 1);
        if (endpoint.FormFactor == 1) key.SetValue("Role:0", new byte[] { 0xE8, 7, 1, 0, 1, 0, 1, 0, 12, 0, 0, 0, 0, 0, 0, 0 });
        using (var properties = key.CreateSubKey("Properties"))
        {
            properties.SetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", apo);
            properties.SetValue("{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0", endpoint.FormFactor);
        }
    }
    using (var key = Registry.LocalMachine.CreateSubKey(apo))
    {
        key.SetValue("NorrelixApoTechDllPath", "apo.dll");
        key.SetValue("NorrelixApoCurrOpMode", Encoding.UTF8.GetBytes("ApoOpMode:UAPO3-Baseline/" + endpoint.Speaker));
    }
    using (var key = Registry.LocalMachine.CreateSubKey(apo + @"\Config"))
    {
        key.SetValue("Product Name", "RALMEDEX Audio");
        key.SetValue("Default Internal", "UAPO3-3D");
        key.SetValue("Default Headphone", "UAPO3-Surround");
    }
    var n = 0;
    foreach (var speaker in speakers)
        foreach (var mode in modes)
            using (var key = Registry.LocalMachine.CreateSubKey(apo + @"\OpModes\" + n++))
            {
                key.SetValue("Name", "ApoOpMode:" + mode + "/" + speaker);
                key.SetValue("APOEnable", 0);
            }
}
