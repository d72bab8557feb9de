/*
 * Tests the preset code against real files in a temporary folder. Presets are written through
 * DevicePresetXmlSource and then read back by the enumerator, the saver, a second source or the
 * folder watch. MakePreset gives every preset the same gains and filters, so tests can check
 * values and not only names. The selection tests chain two DevicePresetSelectionXmlSource objects,
 * where the first writes the file that the second falls back on. The mediator tests move settings
 * between a preset and an NSDevice's settings store in both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DevicePresetsController;
using NahimicSettingsControlExpertLib;
using Xunit;

public class DevicePresetsTests : IDisposable
{
    /// <summary>
    /// Ends in a directory separator because the tests build file paths by plain concatenation, as
    /// in _dir + "a.xml".
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "presets-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

    /// <summary>
    /// xUnit makes a new instance for each test, so each test creates and then deletes its own
    /// folder.
    /// </summary>
    public DevicePresetsTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    private static DevicePreset MakePreset(Guid id, string name, params FormFactor[] formFactors)
    {
        var gains = new Dictionary<EQBands, float>();
        // Each band from EQ31Hz up to, but not including, Count gets its enum value minus 4.5 as
        // its gain. EQ31Hz gets -4.5 and EQ16kHz gets 4.5, the two ends the apply test checks.
        for (var band = EQBands.EQ31Hz; band < EQBands.Count; band++)
        {
            gains[band] = (float)band - 4.5f;
        }
        // FL has three values and FR has one, so the tests can tell the channels apart and check
        // that each count survives.
        return new DevicePreset
        {
            ID = id, Name = name, IsEditable = true, SupportedFormFactors = formFactors.ToList(),
            EQState = true, EQGains = gains, UseDeviceOptimizationFilter = true,
            DeviceOptimizationFilterFL = new[] { 0.5f, -1.25f, 3f }, DeviceOptimizationFilterFR = new[] { 2f }
        };
    }

    private DevicePresetXmlSource WritePreset(string file, DevicePreset preset)
    {
        var source = new DevicePresetXmlSource(_dir + file);
        source.Save(preset);
        return source;
    }

    /// <summary>
    /// Polls up to 100 times, 100 ms apart, which is about ten seconds. It returns the condition's
    /// last value, so Assert.True fails only if the condition never held.
    /// </summary>
    private static bool WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
        return condition();
    }

    [Fact]
    public void ListsThePresetsOfAFormFactorAndSkipsFilesThatAreNoPreset()
    {
        // Both is listed because Headphones is one of its two form factors. Internal is left out.
        WritePreset("a.xml", MakePreset(Guid.NewGuid(), "Phones", FormFactor.Headphones));
        WritePreset("b.xml", MakePreset(Guid.NewGuid(), "Both", FormFactor.Headphones, FormFactor.Speakers));
        WritePreset("c.xml", MakePreset(Guid.NewGuid(), "Internal", FormFactor.InternalSpeakers));
        // Neither file is a preset, one being XML with another root and one not XML at all. The
        // enumerator has to pass over both and still list the rest.
        File.WriteAllText(_dir + "d.xml", "<NotAPreset/>");
        File.WriteAllText(_dir + "e.xml", "not xml");

        var presets = new DevicePresetEnumerator(new DevicePresetFilesEnumerator(_dir)).GetDevicePresets(FormFactor.Headphones);

        // The names are sorted so the order of the folder listing does not matter.
        Assert.Equal(new[] { "Both", "Phones" }, presets.Select(p => p.Name).OrderBy(n => n));
    }

    [Fact]
    public void FolderWatchRaisesTheChangedSource()
    {
        var source = WritePreset("a.xml", MakePreset(Guid.NewGuid(), "Before", FormFactor.Speakers));
        var files = new DevicePresetFilesEnumerator(_dir);
        IDevicePresetSource changed = null;
        files.DevicePresetSourceChanged += s => changed = s;

        // Saving another preset into the watched file is the change the watch must raise. It
        // raises it with a source that reads the new content.
        source.Save(MakePreset(Guid.NewGuid(), "After", FormFactor.Speakers));

        Assert.True(WaitFor(() => changed != null));
        Assert.Equal("After", changed.Read().Name);
    }

    [Fact]
    public void PresetFileRoundTripKeepsGainsAndFilters()
    {
        var preset = MakePreset(Guid.NewGuid(), "Round", FormFactor.Speakers);
        WritePreset("a.xml", preset);

        var read = new DevicePresetXmlSource(_dir + "a.xml").Read();

        Assert.Equal(preset.ID, read.ID);
        Assert.Equal(preset.EQGains, read.EQGains);
        Assert.Equal(preset.DeviceOptimizationFilterFL, read.DeviceOptimizationFilterFL);
        Assert.Equal(preset.DeviceOptimizationFilterFR, read.DeviceOptimizationFilterFR);
        // Besides the round trip, this checks how the one-value FR filter is stored in the file.
        Assert.Contains("<DeviceOptimizationFilterFR>AAAAQA==</DeviceOptimizationFilterFR>", File.ReadAllText(_dir + "a.xml"));
    }

    [Fact]
    public void SaverWritesEveryFileHoldingTheSameId()
    {
        var id = Guid.NewGuid();
        WritePreset("a.xml", MakePreset(id, "Old", FormFactor.Speakers));
        // b.xml shares the id but has another form factor. The saver still rewrites it, because
        // matching goes by id alone.
        WritePreset("b.xml", MakePreset(id, "Old", FormFactor.Headphones));
        WritePreset("c.xml", MakePreset(Guid.NewGuid(), "Other", FormFactor.Speakers));
        // An unreadable file sits among the presets, and the saver has to get past it and still
        // rewrite both matching files.
        File.WriteAllText(_dir + "0.xml", "<broken");

        new DevicePresetSaver(new DevicePresetFilesEnumerator(_dir)).Save(MakePreset(id, "New", FormFactor.Speakers));

        Assert.Equal("New", new DevicePresetXmlSource(_dir + "a.xml").Read().Name);
        Assert.Equal("New", new DevicePresetXmlSource(_dir + "b.xml").Read().Name);
        Assert.Equal("Other", new DevicePresetXmlSource(_dir + "c.xml").Read().Name);
    }

    [Fact]
    public void DeviceSelectionIsCopiedFromTheGenericFileReadSavedAndWatched()
    {
        Directory.CreateDirectory(_dir + "devices");
        var generic = new DevicePresetSelection { [FormFactor.Speakers] = Guid.NewGuid() };
        // Saving through a source named generic in _dir writes _dir + "generic.xml", which is the
        // fallback file of the next source.
        new DevicePresetSelectionXmlSource(_dir + "none.xml", _dir, "generic").Save(generic);

        var source = new DevicePresetSelectionXmlSource(_dir + "generic.xml", _dir + "devices" + Path.DirectorySeparatorChar, "{0.0.0.00000000}.{dev}");
        // The device folder has no selection file yet, so the first read gives the generic
        // selection.
        Assert.Equal(generic, source.Read());

        int changes = 0;
        // The counter is bumped with Interlocked because the handler may run off the test thread
        // while WaitFor reads it.
        source.SelectionChanged += () => Interlocked.Increment(ref changes);
        var chosen = source.Read();
        chosen[FormFactor.Headphones] = Guid.NewGuid();
        // The save goes to the device's own file, and a later read returns the added Headphones
        // choice.
        source.Save(chosen);

        Assert.Equal(chosen, source.Read());
        Assert.True(WaitFor(() => changes > 0));
    }

    [Fact]
    public void UnreadableSelectionFileReadsAsAnAllEmptySelection()
    {
        File.WriteAllText(_dir + "dev.xml", "<broken");

        var source = new DevicePresetSelectionXmlSource(_dir + "none.xml", _dir, "dev");
        var selection = source.Read();

        // With the file broken and the fallback missing, the read still gives one entry for each
        // of the three form factors, all Guid.Empty.
        Assert.Equal(3, selection.Count);
        Assert.All(selection.Values, id => Assert.Equal(Guid.Empty, id));
        // FileMode.Create truncates the file and keeps it open. A read at that moment must still
        // give empty ids and not throw.
        using (File.Open(_dir + "dev.xml", FileMode.Create)) // held open by a Save
        {
            Assert.All(source.Read().Values, id => Assert.Equal(Guid.Empty, id));
        }
    }

    [Fact]
    public void ApplyingAPresetFillsTheDeviceStore()
    {
        var device = new NSDevice();
        var preset = MakePreset(Guid.NewGuid(), "Apply", FormFactor.Speakers);

        new NSDevicePresetMediator().ApplySettingsToNSDevice(device, preset);

        // EQ gains become float settings, EQState becomes the frequency enabled state, and the
        // filter flag becomes the device optimization state.
        Assert.Equal(-4.5f, device.Settings[ENahimicSetting.esgEqualizerGainFloat31].Value);
        Assert.Equal(4.5f, device.Settings[ENahimicSetting.esgEqualizerGainFloat16kHz].Value);
        Assert.Equal(true, device.Settings[ENahimicSetting.esgFrequencyEnabledState].Value);
        Assert.Equal(true, device.Settings[ENahimicSetting.esgDeviceOptimizationEnabledState].Value);
        // Each filter is stored as an FltArray whose nCount is the number of values: 3 for FL and
        // 1 for FR.
        var fl = (FltArray)device.Settings[ENahimicSetting.esgDeviceOptimizationFilterFL].Value;
        Assert.Equal(preset.DeviceOptimizationFilterFL, fl.afArray);
        Assert.Equal(3, fl.nCount);
        Assert.Equal(1, ((FltArray)device.Settings[ENahimicSetting.esgDeviceOptimizationFilterFR].Value).nCount);
    }

    [Fact]
    public void AMissingFilterLeavesTheDeviceFilterButTheFlagIsWritten()
    {
        var device = new NSDevice();
        var preset = MakePreset(Guid.NewGuid(), "NoFilter", FormFactor.Speakers);
        // With FL null, the FL setting is never created. The false flag is still written.
        preset.DeviceOptimizationFilterFL = null;
        preset.UseDeviceOptimizationFilter = false;

        new NSDevicePresetMediator().ApplySettingsToNSDevice(device, preset);

        Assert.False(device.Settings.ContainsKey(ENahimicSetting.esgDeviceOptimizationFilterFL));
        Assert.Equal(false, device.Settings[ENahimicSetting.esgDeviceOptimizationEnabledState].Value);
    }

    [Fact]
    public void OneGainFromTheDeviceIsSavedIntoThePresetFile()
    {
        var source = WritePreset("a.xml", MakePreset(Guid.NewGuid(), "Save", FormFactor.Speakers));
        var device = new NSDevice();
        // Only the 1kHz gain is set on the device, to 7.25.
        device.OpenSetting(ENahimicSetting.esgEqualizerGainFloat1kHz, out INSSetting gain);
        gain.SetFloatSetting(7.25f);
        var mediator = new NSDevicePresetMediator();

        // Saving one setting changes only that gain in the file. The 31Hz gain keeps the -4.5 that
        // MakePreset gave it.
        mediator.SaveToDevicePresetSetting(source, device, ENahimicSetting.esgEqualizerGainFloat1kHz);

        var saved = source.Read();
        Assert.Equal(7.25f, saved.EQGains[EQBands.EQ1kHz]);
        Assert.Equal(-4.5f, saved.EQGains[EQBands.EQ31Hz]);
        // The enabled-state setting was never opened on this device, and asking to save it throws
        // KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => mediator.SaveToDevicePresetSetting(source, device, ENahimicSetting.esgFrequencyEnabledState));
    }
}
