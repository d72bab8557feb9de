/*
 * Checks three NhSMConfig pieces that hold no UI type. It tests a Language value's code, display
 * name and equality, then CObservableSortedSet ordering, duplicate rejection and re-sorting after
 * an element reports a property change, then the first-match theme lookup by audio hardware ID.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Common;
using LanguageManager;
using LanguageManagerCOMLib;
using NhSMConfig;
using Xunit;

// Only classes that hold no WPF type: under Mono App, Manager and AlleVel cannot load.
public class NhSMConfigTests
{
    [Fact]
    public void LanguageGivesItsCodeAndNameAndEqualsBySameLanguage()
    {
        Language german = new Language(ENhLanguage.NhLang_DEDE);

        Assert.Equal("de-DE", german.CodeName);
        Assert.Equal("Deutsch", german.ToString());
        Assert.Equal(german, new Language { ELang = ENhLanguage.NhLang_DEDE });
        Assert.NotEqual(german, new Language(ENhLanguage.NhLang_ENUS));
    }

    /// <summary>
    /// A minimal element for the sorted set: it is ordered by _key and raises PropertyChanged on
    /// every Key assignment, so the test can see whether the set reacts to that notification.
    /// </summary>
    class Item : INotifyPropertyChanged, System.IComparable
    {
        int _key;
        public int Key { get { return _key; } set { _key = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Key")); } }
        public int CompareTo(object obj) { return _key.CompareTo(((Item)obj)._key); }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    [Fact]
    public void SortedSetKeepsOrderWithoutDuplicatesAndResortsOnChange()
    {
        Item a = new Item { Key = 3 }, b = new Item { Key = 1 }, c = new Item { Key = 2 };
        CObservableSortedSet<Item> set = new CObservableSortedSet<Item> { a, b, c, a };
        int resets = 0;
        // The handler is subscribed after the adds, so only the re-sort caused by b.Key = 4 can be
        // counted, and actions other than Reset add nothing.
        set.CollectionChanged += (s, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 0;

        Assert.Equal(new[] { b, c, a }, set.ToArray());
        b.Key = 4;
        // b moves from first to last, since the keys are now c=2, a=3 and b=4.
        Assert.Equal(new[] { c, a, b }, set.ToArray());
        Assert.Equal(1, resets);
    }

    [Fact]
    public void HardwareIdSelectsTheMostSpecificThemeFirst()
    {
        // The lookup takes the first association in list order that matches, so a more specific
        // entry has to come before a general one.
        string ThemeOf(string hardwareId) => ThemeLoader.ThemesAssociation.FirstOrDefault(t => t.IsAssociated(hardwareId)).ThemeName;

        Assert.Equal("Briveria2Theme", ThemeOf(@"HDAUDIO\FUNC_01&VEN_10EC&DEV_0900&SUBSYS_10438653&REV_1000"));
        // The lower-case ID still matches, so the test expects the comparison to ignore case.
        Assert.Equal("BriveriaROG2Theme", ThemeOf(@"hdaudio\func_01&ven_10ec&dev_0256"));
        Assert.Null(ThemeOf(@"HDAUDIO\FUNC_01&VEN_8086&DEV_2812"));
    }
}
