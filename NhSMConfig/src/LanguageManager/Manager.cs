/*
 * Loads localized WPF resource dictionaries for the language reported by a COM language manager,
 * and reloads them when that manager reports a change. InitializeUILanguage registers this object
 * as a notification client, which is how the COM side reaches LanguageChanged, and it must run
 * before UninitializeUILanguage. Each load merges a new dictionary into the target
 * ResourceDictionary. LanguageChangedEvent is raised only after the new strings are merged.
 */
using LanguageManagerCOMLib;
using System;
using System.Windows;

namespace LanguageManager
{
    public class Manager : ILanguageNotificationClient
    {
        /// <summary>
        /// Selects which of two file layouts LoadResources builds the path from. The parameterless
        /// constructor leaves the default value, LocalizationFileGenerated.
        /// </summary>
        public enum LocalizationResourceType
        {
            LocalizationFileGenerated,
            DefaultMVSLocalizationFiles,
        }

        private ResourceDictionary resources;
        private ILanguageManager languageManagerCOM;
        private bool isInitialized = false;
        private LocalizationResourceType locType;

        public Manager()
        {
        }

        public Manager(LocalizationResourceType locType)
        {
            this.locType = locType;
        }

        public void InitializeUILanguage(ResourceDictionary resources)
        {
            // A second call throws until UninitializeUILanguage resets the flag.
            if (isInitialized)
                throw new Exception("LanguageManager Already iniatialized!");

            this.resources = resources;

            languageManagerCOM = new LanguageManagerCOMClass();
            languageManagerCOM.RegisterNotificationClient(this);

            ENhLanguage currentLang;
            languageManagerCOM.GetNhLanguage(out currentLang);

            // English is merged first and the current language after it. WPF searches merged
            // dictionaries from last to first, so translated keys win and keys missing from the
            // translation fall back to English.
            LoadResources(resources, ENhLanguage.NhLang_ENUS);

            if (currentLang != ENhLanguage.NhLang_ENUS)
            {
                LoadResources(resources, currentLang);
            }

            isInitialized = true;
        }

        public void UninitializeUILanguage()
        {
            languageManagerCOM.UnregisterNotificationClient(this);
            isInitialized = false;
        }

        public void SetNhLanguage(ENhLanguage lang)
        {
            if (languageManagerCOM != null)
            {
                languageManagerCOM.SetNhLanguage(lang);
            }
        }

        public void LanguageChanged(ENhLanguage eLanguage)
        {
            // Each change appends another dictionary while earlier ones stay merged; the newest
            // one takes precedence for the keys it defines.
            LoadResources(resources, eLanguage);

            if (LanguageChangedEvent != null)
            {
                LanguageChangedEvent(this, new EventArgs());
            }
        }

        private void LoadResources(ResourceDictionary destResources, ENhLanguage eLang)
        {
            ResourceDictionary resDict = new ResourceDictionary();

            Language lang = new Language(eLang);

            string locFilePath = null;

            if (locType == LocalizationResourceType.LocalizationFileGenerated)
            {
                locFilePath = "Localization\\Localization." + lang.CodeName + ".xaml";
            }
            else if (locType == LocalizationResourceType.DefaultMVSLocalizationFiles)
            {
                locFilePath = "Localization\\" + lang.CodeName + "\\LocalizationDictionary." + lang.CodeName + ".xaml";
            }

            string uri = "pack://application:,,,/" + typeof(Manager).Assembly.GetName().Name + ";component/";
            uri += locFilePath;
            Uri myResourceDictionaryUri = new Uri(uri);

            // If assigning Source throws, for example because no resource exists at that path, the
            // exception is swallowed and nothing is merged for that language.
            try
            {
                resDict.Source = myResourceDictionaryUri;
                destResources.MergedDictionaries.Add(resDict);
            }
            catch (Exception)
            { /* No resource for current language was found */}
        }

        public event EventHandler LanguageChangedEvent;
    }
}
