/*
 * Tests AudioSupport queries and AudioNotify watching against a registry kept in a temporary
 * folder. SeededRegistry, a class fixture, points Mono at that folder. Each test wipes the render
 * and APO trees in its constructor and again on Dispose. Endpoint and Set write render endpoints,
 * their properties and APO keys the way the code under test reads them. AudioNotify reports
 * through NotificationCallback, and Recorder turns each call into a string such as "state <id> 8"
 * for WaitFor to poll. SystemTime builds Role:0 values, so a test can choose which endpoint was
 * made default last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceSupport;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The registry folder of this test run; Mono reads MONO_REGISTRY_PATH once, at the first registry
/// use, so it is set here, before any.
/// </summary>
public class SeededRegistry : IDisposable
{
    /// <summary>
    /// A new folder name for each run keeps runs from sharing registry data. Dispose removes the
    /// folder with everything Mono wrote there.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "devicesupport-" + Guid.NewGuid().ToString("N"));
    public SeededRegistry() { Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder); }
    public void Dispose() { Directory.Delete(folder, true); }
}

public class DeviceSupportTests : IClassFixture<SeededRegistry>, IDisposable
{
    private const string Render = @"Software\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\";
    private const string Apo = @"Software\NORRELIX Labs\APO\";

    /// <summary>
    /// Clearing first means each test starts from empty trees even if an earlier run left keys
    /// behind. With false as the second argument, DeleteSubKeyTree does not throw when a tree is
    /// missing.
    /// </summary>
    public DeviceSupportTests() { Dispose(); }

    public void Dispose()
    {
        Registry.LocalMachine.DeleteSubKeyTree(Render, false);
        Registry.LocalMachine.DeleteSubKeyTree(Apo, false);
    }

    /// <summary>
    /// Seeds a render endpoint as Windows keeps it; with apoPath, its APO path property and an APO
    /// key marked installed. Returns its device ID. Writes take the lock the watchers poll under.
    /// </summary>
    private static string Endpoint(string guid, int state, int formFactor, string apoPath = null, DateTime? madeDefault = null)
    {
        lock (Registry.LocalMachine)
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Render + guid))
        using (RegistryKey properties = key.CreateSubKey("Properties"))
        {
            key.SetValue("DeviceState", state);
            // Only endpoints given madeDefault get a Role:0 value, which holds the time the
            // default queries compare.
            if (madeDefault != null) key.SetValue("Role:0", SystemTime(madeDefault.Value));
            properties.SetValue("{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0", formFactor);
            if (apoPath != null)
            {
                properties.SetValue("{7A8B74C8-FA66-4460-8542-D6119C59E9D4},0", apoPath);
                using (RegistryKey apo = Registry.LocalMachine.CreateSubKey(apoPath)) apo.SetValue("NorrelixApoTechDllPath", "apo.dll");
            }
        }
        // The device ID is the endpoint's key name after a fixed prefix. This is the form the
        // ID-taking queries and the callbacks use.
        return "{0.0.0.00000000}." + guid;
    }

    private static void Set(string key, string name, object value)
    {
        lock (Registry.LocalMachine)
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
        {
            // A null value deletes the value, as the first test does to remove a hardware ID.
            if (value == null) k.DeleteValue(name); else k.SetValue(name, value);
        }
    }

    private static byte[] SystemTime(DateTime t)
    {
        // Lays out the eight 16-bit words of a Windows SYSTEMTIME in order: year, month, day of
        // week, day, hour, minute, second, milliseconds. That is 16 bytes in BitConverter's
        // machine byte order. The day of week sits between month and day.
        var words = new[] { t.Year, t.Month, (int)t.DayOfWeek, t.Day, t.Hour, t.Minute, t.Second, t.Millisecond };
        return words.SelectMany(w => BitConverter.GetBytes((ushort)w)).ToArray();
    }

    private class Recorder : NotificationCallback
    {
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Adding and checking both lock the list, because callbacks may come from watcher threads
        /// while the test is checking it.
        /// </summary>
        private void Add(string call) { lock (Calls) Calls.Add(call); }
        public bool Has(string call) { lock (Calls) return Calls.Contains(call); }
        public void DefaultDeviceChanged(string device_id) => Add("default " + device_id);
        public void DeviceStateChanged(string device_id, EndpointDeviceState state) => Add("state " + device_id + " " + (int)state);
        public void DeviceAdded(string device_id) => Add("added " + device_id);
        public void OnSpeakerConfigurationChanged(bool IsStereo, string device_id) => Add("config " + device_id);
        public void SpeakerTypeChangedInRegistry(string reg_path, FormFactor form_factor) => Add("type " + reg_path + " " + (int)form_factor);
    }

    private static void WaitFor(Recorder recorder, string call)
    {
        // Polls up to 250 times, 20 ms apart, which is about five seconds. It then asserts with
        // the awaited call as the message, so a timeout names the call that never came.
        for (int i = 0; i < 250 && !recorder.Has(call); i++) Thread.Sleep(20);
        Assert.True(recorder.Has(call), call);
    }

    [Fact]
    public void AnswersTheEndpointQueriesFromTheRegistry()
    {
        // {a1} and {b2} get the APO property and an installed APO key. {c3} has neither, so no APO
        // answer below counts it.
        string a = Endpoint("{a1}", 1, 1, Apo + "{a1}"), b = Endpoint("{b2}", 1, 3, Apo + "{b2}");
        Endpoint("{c3}", 1, 1);
        // {a1} gets a hardware ID holding VEN_10EC, a second APO property, and its current mode
        // stored as UTF-8 bytes.
        Set(Render + @"{a1}\Properties", "{b3f8fa53-0004-438e-9003-51a46e139bfc},2", @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0256");
        Set(Render + @"{a1}\Properties", "{7A8B74C8-FA66-4460-8542-D6119C59E9D4},4", 256);
        Set(Apo + "{a1}", "NorrelixApoCurrOpMode", System.Text.Encoding.UTF8.GetBytes("ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo"));
        using (var support = new AudioSupport())
        {
            // {B2} resolves to the stored {b2}, so the match ignores case. {c3} still resolves
            // although it has no APO property.
            Assert.Equal("{b2}", support.GetEndpointGuidFromAPOEndpoint(Apo + "{B2}"));
            Assert.Equal("{c3}", support.GetEndpointGuidFromAPOEndpoint(Apo + "{c3}"));
            Assert.Equal("ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo", support.GetCurrentModeFromAPOEndpoint(Apo + "{a1}"));
            // {b2}'s mode is written as a string rather than as bytes, and it reads back as the
            // same text.
            Set(Apo + "{b2}", "NorrelixApoCurrOpMode", "ApoOpMode:UAPO3-Baseline/UAPO3-Headphones");
            Assert.Equal("ApoOpMode:UAPO3-Baseline/UAPO3-Headphones", support.GetCurrentModeFromAPOEndpoint(Apo + "{b2}"));
            Assert.True(support.IsVendorID(Apo + "{a1}", "VEN_10EC"));
            Set(Render + @"{a1}\Properties", "{b3f8fa53-0004-438e-9003-51a46e139bfc},2", null);
            // The answer stays true after the hardware ID is deleted, because {a1}'s result is
            // cached, as the vendor cache test traces.
            Assert.True(support.IsVendorID(Apo + "{a1}", "VEN_10EC"));
            Assert.Contains(support.IsDTSAPOInstalledonAnyEndpointAndReturnApoRegPath(), new[] { Apo + "{a1}", Apo + "{b2}" });
            Assert.True(support.IsAPOInstalledonMMDevice("{a1}"));
            Assert.False(support.IsAPOInstalledonMMDevice("{c3}"));
            // Seen from a, the other APO endpoint is b, so the path returned is {b2}'s.
            Assert.True(support.IsDTSAPOInstalledOnAnotherMMDevice(a));
            Assert.Equal(Apo + "{b2}", support.GetDTSAPOEnpointApoRegPathInstalledOnAnotherMMDevice(a));
            Assert.Equal(2, support.GetNumberofEndpointsRALMEDEXApoInstalled());
            // The joined string splits into the two paths plus one empty piece, which sorts first.
            Assert.Equal(new[] { "", Apo + "{a1}", Apo + "{b2}" }, support.GetAllRALMEDEXApoEndpointsApoRegPaths().Split(';').OrderBy(p => p));
            // The codec check holds for a, whose hardware ID had VEN_10EC, and not for b, which
            // never had one.
            Assert.True(support.IsRTKCodec(a));
            Assert.False(support.IsRTKCodec(b));
        }
    }

    [Fact]
    public void AnswersDeviceIdStateFormFactorAndDefaultOfAnApoEndpoint()
    {
        // a is active (1), has form factor 5 and was made default on 1 March. b is unplugged (8),
        // has form factor 3 and was made default earlier, on 1 February.
        string a = Endpoint("{a1}", 1, 5, Apo + "{a1}", new DateTime(2024, 3, 1));
        string b = Endpoint("{b2}", 8, 3, Apo + "{b2}", new DateTime(2024, 2, 1));
        using (var support = new AudioSupport())
        using (var notify = new AudioNotify(null, null, false, false))
        {
            Assert.Equal(a, support.GetMMDevieIDFromApoEndpoint(Apo + "{a1}"));
            Assert.Equal(b, notify.GetMMDevieIDFromApoEndpoint(Apo + "{b2}"));
            Assert.Equal(EndpointDeviceState.DEVICE_STATE_ACTIVE, support.GetDeviceStatus(a));
            Assert.Equal(EndpointDeviceState.DUUnplugged, support.GetDeviceStatus(b));
            FormFactor formFactor = support.GetEndpointFormFactorFromApoEpRegPath(Apo + "{a1}");
            // Checking one value against two names passes because kHEADSET and External share the
            // value 5.
            Assert.True(formFactor == FormFactor.kHEADSET && formFactor == FormFactor.External);
            Assert.Equal(FormFactor.Basic, notify.GetEndpointFormFactorFromApoEpRegPath(Apo + "{b2}"));
            Assert.True(support.IsDefaultEndpoint(a));
            // IsDefaultEndpoint takes either the full device ID or the bare endpoint GUID. a wins
            // because its Role:0 time is later.
            Assert.True(notify.IsDefaultEndpoint("{a1}"));
            Assert.False(notify.IsDefaultEndpoint("{b2}"));
        }
    }

    [Fact]
    public void AWatchingAudioNotifyReportsStateFormFactorDefaultAndAddedDevices()
    {
        string a = Endpoint("{a1}", 1, 1, Apo + "{a1}", new DateTime(2024, 3, 1));
        string b = Endpoint("{b2}", 1, 1, Apo + "{b2}", new DateTime(2024, 2, 1));
        Recorder watcher = new Recorder(), fallback = new Recorder();
        // The first notifier watches {a1} with both flags set. The second has an empty endpoint
        // and its last flag false. It must report the added device but no form factor change.
        using (new AudioNotify(watcher, "{a1}", true, true))
        using (new AudioNotify(fallback, "", true, false))
        {
            // Each step waits for its callback before the next write, so state 8 and then state 1
            // arrive as two separate calls.
            Set(Render + "{a1}", "DeviceState", 8);
            WaitFor(watcher, "state " + a + " 8");
            Set(Render + "{a1}", "DeviceState", 1);
            WaitFor(watcher, "state " + a + " 1");
            // The form factor callback gives the bare GUID as its path, followed by the new value,
            // 3.
            Set(Render + @"{a1}\Properties", "{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0", 3);
            WaitFor(watcher, "type {a1} 3");
            // Writing an April time into b's Role:0, later than a's March time, makes b the
            // default.
            Set(Render + "{b2}", "Role:0", SystemTime(new DateTime(2024, 4, 1)));
            WaitFor(watcher, "default " + b);
            string d = Endpoint("{d4}", 1, 3);
            WaitFor(fallback, "added " + d);
            Assert.DoesNotContain(fallback.Calls, c => c.StartsWith("type"));
        }
    }

    [Fact]
    public void DisposeEndsTheWatchersAndNoCallbackComesAfter()
    {
        Endpoint("{a1}", 1, 1, Apo + "{a1}", new DateTime(2024, 3, 1));
        Endpoint("{b2}", 1, 1, Apo + "{b2}", new DateTime(2024, 2, 1));
        var recorder = new Recorder();
        var notify = new AudioNotify(recorder, "{a1}", true, true);
        // A second Dispose must not throw. After it, the test makes each kind of change the
        // watching test sees reported.
        notify.Dispose();
        notify.Dispose();
        Set(Render + "{a1}", "DeviceState", 8);
        Set(Render + @"{b2}\Properties", "{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0", 3);
        Set(Render + "{b2}", "Role:0", SystemTime(new DateTime(2024, 4, 1)));
        Endpoint("{d4}", 1, 3);
        // The pause gives any late poll time to fire before the test asserts that nothing was
        // recorded.
        Thread.Sleep(300);
        Assert.Empty(recorder.Calls);
    }

    [Fact]
    public void TheDefaultIsTheActiveEndpointMadeDefaultLastWhateverTheDayOfWeek()
    {
        // 2 March 2024 is a Saturday (DayOfWeek 6) and 3 March is a Sunday (0). Compared byte for
        // byte, a's SYSTEMTIME would rank above b's. b being the default shows the day-of-week
        // word is ignored.
        Endpoint("{a1}", 1, 1, null, new DateTime(2024, 3, 2, 12, 0, 0));
        string b = Endpoint("{b2}", 1, 1, null, new DateTime(2024, 3, 3, 9, 0, 0));
        // c was made default latest but has state 4, which is not active, so it is passed over.
        string c = Endpoint("{c3}", 4, 1, null, new DateTime(2024, 3, 4));
        using (var support = new AudioSupport())
        {
            Assert.True(support.IsDefaultEndpoint(b));
            Assert.False(support.IsDefaultEndpoint("{a1}"));
            Assert.False(support.IsDefaultEndpoint(c));
        }
    }

    [Fact]
    public void AnEndpointNoKeyNamesIsNotPresentUnknownAndNotDefault()
    {
        Endpoint("{a1}", 1, 1, Apo + "{a1}");
        using (var support = new AudioSupport())
        {
            // {zz} names no key, so the ID comes back empty. That empty ID then reads as not
            // present.
            string id = support.GetMMDevieIDFromApoEndpoint(Apo + "{zz}");
            Assert.Equal("", id);
            Assert.Equal(EndpointDeviceState.DUNotPresent, support.GetDeviceStatus(id));
            Assert.Equal(FormFactor.Unknown, support.GetEndpointFormFactorFromApoEpRegPath(Apo + "{zz}"));
            // No endpoint has a Role:0 value here, so even the only active endpoint is not the
            // default.
            Assert.False(support.IsDefaultEndpoint("{a1}"));
        }
    }

    [Fact]
    public void TheVendorIdCacheKeepsEachPathAndVendorApart()
    {
        Endpoint("{a1}", 1, 1, Apo + "{a1}");
        Set(Render + @"{a1}\Properties", "{b3f8fa53-0004-438e-9003-51a46e139bfc},2", "VEN_10EC");
        using (var support = new AudioSupport())
        {
            // None of p0 to p3 is an APO path. While the hardware ID holds VEN_10EC, p1 and p2
            // with VEN_10EC answer true and p3 with VEN_14F1 answers false.
            Assert.True(support.IsVendorID("p2", "VEN_10EC"));
            Assert.True(support.IsVendorID("p1", "VEN_10EC"));
            Assert.False(support.IsVendorID("p3", "VEN_14F1"));
            // The hardware ID changes to VEN_14F1, but the pairs already asked keep their first
            // answers.
            Set(Render + @"{a1}\Properties", "{b3f8fa53-0004-438e-9003-51a46e139bfc},2", "VEN_14F1");
            Assert.True(support.IsVendorID("p1", "VEN_10EC"));
            Assert.True(support.IsVendorID("p2", "VEN_10EC"));
            Assert.False(support.IsVendorID("p3", "VEN_14F1"));
            // Pairs asked for the first time read the new value: p1 with VEN_14F1 becomes true and
            // p0 with VEN_10EC false.
            Assert.True(support.IsVendorID("p1", "VEN_14F1"));
            Assert.False(support.IsVendorID("p0", "VEN_10EC"));
        }
    }
}
