/*
 * Runs the cynora service against a Mono registry stored in a temporary folder. Each test seeds
 * render endpoints and APO keys under LocalMachine, starts the service, changes registry values
 * and polls for the mode written back. The class fixture has to set the registry path before any
 * registry access. Each test instance first wipes the Render and APO trees, and Dispose stops the
 * service so its listeners do not run on into the next test. The last test runs the project
 * installer in memory.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using cynora;
using DeviceSupport;
using Microsoft.Win32;
using Xunit;

/// <summary>The registry folder of this run, set before any registry use (Mono reads it once).</summary>
public class SeededRegistry : IDisposable
{
    /// <summary>
    /// A fresh GUID per run keeps separate runs from sharing registry data.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "cynora-" + Guid.NewGuid().ToString("N"));
    public SeededRegistry() { Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder); }
    /// <summary>
    /// Deletes the whole folder recursively, together with every key the tests wrote.
    /// </summary>
    public void Dispose() { Directory.Delete(folder, true); }
}

/// <summary>The service, started and stopped as the service manager does.</summary>
public class Service : Service1
{
    /// <summary>
    /// The 300 ms pause gives the started service time to act before the test asserts or writes
    /// more.
    /// </summary>
    public void RunOnStart() { OnStart(null); Thread.Sleep(300); }
    public void RunOnStop() { OnStop(); }
}

public class ServiceTests : IClassFixture<SeededRegistry>, IDisposable
{
    private const string Render = @"Software\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\";
    private const string Apo = @"Software\NORRELIX Labs\APO\";
    private const string AppKey = Apo + "APO GUI";
    private readonly Service service = new Service();

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own Service and an empty
    /// Render and APO tree. The false argument makes a missing tree not an error.
    /// </summary>
    public ServiceTests()
    {
        lock (Registry.LocalMachine)
        {
            Registry.LocalMachine.DeleteSubKeyTree(Render, false);
            Registry.LocalMachine.DeleteSubKeyTree(Apo, false);
        }
    }

    public void Dispose() { service.RunOnStop(); }

    /// <summary>
    /// Seeds, in one go as the watchers see it, an active render endpoint carrying the APO with the
    /// Surround and 3D modes of each speaker type ("Default Internal" is 3D).
    /// </summary>
    private static void Endpoint(string guid, int formFactor, int madeDefault = 0)
    {
        string apo = Apo + guid;
        lock (Registry.LocalMachine)
        {
            Set(apo, "NorrelixApoTechDllPath", "apo.dll");
            Set(apo + @"\Config", "Product Name", "RALMEDEX Studio Sound");
            Set(apo + @"\Config", "Default Internal", "UAPO3-3D");
            // n numbers the op modes 0 to 5 in loop order: Internal Stereo Surround is 0 and 3D is
            // 1, Headphone is 2 and 3, and External Stereo is 4 and 5. Key 1 is the one the first
            // test expects to be enabled.
            int n = 0;
            foreach (string speaker in new[] { "Internal Stereo", "Headphone", "External Stereo" })
                foreach (string mode in new[] { "Surround", "3D" })
                    Set(apo + @"\OpModes\" + n++, "Name", "ApoOpMode:UAPO3-" + mode + "/UAPO3-" + speaker);
            // Links the endpoint to its APO by storing that key's path. The next value is the form
            // factor, where these tests expect 1 to give Internal, 3 Headphones and 5 External
            // modes.
            Set(Render + guid + @"\Properties", "{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", apo);
            Set(Render + guid + @"\Properties", "{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0", formFactor);
            // Role:0 is 16 bytes: madeDefault as a ushort from BitConverter, followed by 14 zero
            // bytes. A later test writes 2025 on another endpoint, above this one's 2024.
            if (madeDefault != 0) Set(Render + guid, "Role:0", BitConverter.GetBytes((ushort)madeDefault).Concat(new byte[14]).ToArray());
            // DeviceState is written last, after the APO keys and properties already exist.
            Set(Render + guid, "DeviceState", 1);
        }
    }

    private static void Set(string key, string name, object value)
    {
        // Monitor locks are re-entrant, so Endpoint can call Set while it already holds the same
        // lock.
        lock (Registry.LocalMachine)
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            k.SetValue(name, value);
    }

    private static object Get(string key, string name)
    {
        lock (Registry.LocalMachine)
        using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            return k == null ? null : k.GetValue(name);
    }

    /// <summary>The current mode of the endpoint's APO, where the service sets it.</summary>
    private static string Mode(string guid)
    {
        using (var support = new AudioSupport())
            return support.GetCurrentModeFromAPOEndpoint(Apo + guid);
    }

    private static void WaitFor(string expected, Func<object> actual)
    {
        // Polls up to 100 times at 50 ms, about five seconds, then asserts once more so that a
        // timeout fails showing the last value seen.
        for (int i = 0; i < 100 && !expected.Equals(actual()); i++) Thread.Sleep(50);
        Assert.Equal(expected, actual());
    }

    [Fact]
    public void StartAppliesAndSavesTheConfigDefaultOnAFirstRun()
    {
        // No app setting is stored, so the expected mode is Config's "Default Internal"; it is
        // then saved under Internal, and OpModes\1 gets APOEnable 1.
        Endpoint("{a1}", 1, 2024);
        service.RunOnStart();
        Assert.Equal("ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo", Mode("{a1}"));
        Assert.Equal("ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo", Get(AppKey, "Internal"));
        Assert.Equal(1, Get(Apo + @"{a1}\OpModes\1", "APOEnable"));
    }

    [Fact]
    public void WithNoApoEndpointTheFallbackListenerPicksUpAddedOnesAgainAfterOneWentNotPresent()
    {
        service.RunOnStart();
        Set(AppKey, "Headphones", "ApoOpMode:UAPO3-3D/UAPO3-Headphone");
        Endpoint("{a1}", 3);
        WaitFor("ApoOpMode:UAPO3-3D/UAPO3-Headphone", () => Mode("{a1}"));
        Thread.Sleep(500); // the worker then lists {a1} and ends the first fallback listener
        // DeviceState 4 drops {a1}, and {b2}, added afterwards, must still be picked up.
        Set(Render + "{a1}", "DeviceState", 4);
        Thread.Sleep(300);
        Endpoint("{b2}", 3);
        WaitFor("ApoOpMode:UAPO3-3D/UAPO3-Headphone", () => Mode("{b2}"));
    }

    [Fact]
    public void UnpluggingSavesTheModeAndPluggingInAgainReappliesIt()
    {
        Endpoint("{a1}", 1, 2024);
        Endpoint("{b2}", 3);
        service.RunOnStart();
        Set(Render + "{b2}", "DeviceState", 8);
        // Unplugging stores the endpoint's current mode under the APO key path with "Unplug"
        // appended.
        WaitFor("ApoOpMode:UAPO3-Surround/UAPO3-Headphone", () => Get(AppKey, Apo + "{b2}Unplug"));
        Set(AppKey, "Headphones", "ApoOpMode:UAPO3-3D/UAPO3-Headphone");
        // Plugging in again applies the Headphones setting that was written while the endpoint was
        // unplugged.
        Set(Render + "{b2}", "DeviceState", 1);
        WaitFor("ApoOpMode:UAPO3-3D/UAPO3-Headphone", () => Mode("{b2}"));
    }

    [Fact]
    public void ANewDefaultDeviceGetsItsMode()
    {
        Endpoint("{a1}", 1, 2024);
        Endpoint("{b2}", 3);
        service.RunOnStart();
        Set(AppKey, "Headphones", "ApoOpMode:UAPO3-3D/UAPO3-Headphone");
        // 2025 is above {a1}'s 2024, which marks {b2} as the newer default.
        Set(Render + "{b2}", "Role:0", BitConverter.GetBytes((ushort)2025).Concat(new byte[14]).ToArray());
        WaitFor("ApoOpMode:UAPO3-3D/UAPO3-Headphone", () => Mode("{b2}"));
    }

    [Fact]
    public void ASpeakerTypeChangeInTheRegistryAppliesAndSavesTheModeOfTheNewType()
    {
        Endpoint("{a1}", 1, 2024);
        service.RunOnStart();
        // Form factor 5 switches {a1} to the External Stereo modes.
        Set(Render + @"{a1}\Properties", "{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0", 5);
        WaitFor("ApoOpMode:UAPO3-Surround/UAPO3-External Stereo", () => Mode("{a1}"));
        Assert.Equal("ApoOpMode:UAPO3-Surround/UAPO3-External Stereo", Get(AppKey, "External"));
    }

    [Fact]
    public void StopEndsEveryListenerAlsoOfADroppedEndpoint()
    {
        Endpoint("{a1}", 1, 2024);
        Endpoint("{b2}", 3);
        service.RunOnStart();
        Set(Render + "{b2}", "DeviceState", 4);
        Thread.Sleep(300);
        // None of the changes after the stop may take effect. The one-second sleep gives a
        // remaining listener time to act, so both modes must still be the ones set at start.
        service.RunOnStop();
        Set(AppKey, "Headphones", "ApoOpMode:UAPO3-3D/UAPO3-Headphone");
        Set(Render + "{b2}", "DeviceState", 1);
        Set(Render + @"{a1}\Properties", "{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0", 5);
        Thread.Sleep(1000);
        Assert.Equal("ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo", Mode("{a1}"));
        Assert.Equal("ApoOpMode:UAPO3-Surround/UAPO3-Headphone", Mode("{b2}"));
    }

    [Fact]
    public void TheInstallerInstallsTheServiceProgramRuns()
    {
        var installer = new ProjectInstaller { Context = new InstallContext() };
        var state = new Hashtable();
        // Install and Commit share one state table, as in a normal installer run.
        installer.Install(state);
        installer.Commit(state);
        ServiceInstaller cynora = installer.Installers.OfType<ServiceInstaller>().Single();
        Assert.Equal(service.ServiceName, cynora.ServiceName, ignoreCase: true);
        Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
    }
}
