/*
 * Maps each value of the COM language enumeration to a culture code and a display name. Setting
 * ELang, either directly or through the one-argument constructor, refills CodeName and
 * FriendlyName, so both follow the last value assigned through the setter. Equality and hashing
 * depend only on ELang, so two instances made for the same language compare equal.
 */
namespace LanguageManager
{
    using LanguageManagerCOMLib;

    public class Language
    {
        /// <summary>
        /// Backing field read by Fill. Writing it directly would skip the refill, so assignments in
        /// this class go through ELang.
        /// </summary>
        private ENhLanguage _ELang;
        /// <summary>
        /// The setter is the only caller of Fill. An instance made with the parameterless
        /// constructor keeps null CodeName and FriendlyName until ELang is assigned.
        /// </summary>
        public ENhLanguage ELang
        {
            get
            {
                return _ELang;
            }

            set
            {
                _ELang = value;
                Fill();
            }
        }

        /// <summary>
        /// Returned by ToString, so a list of Language items that relies on ToString shows this
        /// text.
        /// </summary>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// Culture code that Manager.LoadResources inserts into the localization resource path.
        /// </summary>
        public string CodeName { get; private set; }

        public Language()
        {
        }

        public Language(ENhLanguage elang)
        {
            ELang = elang;
        }

        /// <summary>
        /// Example: ELang = NhLang_DEDE sets CodeName to "de-DE" and FriendlyName to "Deutsch".
        /// There is no default branch, so an enum value not listed here leaves both properties at
        /// their previous values, which are null on a new instance.
        /// </summary>
        private void Fill()
        {
            switch (_ELang)
            {
                case ENhLanguage.NhLang_FRFR:
                    CodeName = "fr-fr";
                    FriendlyName = "Français";
                    break;
                case ENhLanguage.NhLang_DEDE:
                    CodeName = "de-DE";
                    FriendlyName = "Deutsch";
                    break;
                case ENhLanguage.NhLang_ZHCN:
                    CodeName = "zh-CN";
                    FriendlyName = "简体中文";
                    break;
                case ENhLanguage.NhLang_ZHTW:
                    CodeName = "zh-TW";
                    FriendlyName = "繁體中文";
                    break;
                case ENhLanguage.NhLang_ITIT:
                    CodeName = "it-IT";
                    FriendlyName = "Italiano";
                    break;
                case ENhLanguage.NhLang_JAJP:
                    CodeName = "ja-JP";
                    FriendlyName = "日本語";
                    break;
                case ENhLanguage.NhLang_KOKR:
                    CodeName = "ko-KR";
                    FriendlyName = "한국어";
                    break;
                case ENhLanguage.NhLang_RURU:
                    CodeName = "ru-RU";
                    FriendlyName = "Русский";
                    break;
                case ENhLanguage.NhLang_PLPL:
                    CodeName = "pl-PL";
                    FriendlyName = "Polski";
                    break;
                case ENhLanguage.NhLang_PTPT:
                    CodeName = "pt-PT";
                    FriendlyName = "Português";
                    break;
                case ENhLanguage.NhLang_ESES:
                    CodeName = "es-ES";
                    FriendlyName = "Español";
                    break;
                case ENhLanguage.NhLang_ENUS:
                    CodeName = "en-US";
                    FriendlyName = "English";
                    break;
                case ENhLanguage.NhLang_DADK:
                    CodeName = "da-DK";
                    FriendlyName = "Danish";
                    break;
                case ENhLanguage.NhLang_NLNL:
                    CodeName = "nl-NL";
                    FriendlyName = "Dutch";
                    break;
                case ENhLanguage.NhLang_HUHU:
                    CodeName = "hu-HU";
                    FriendlyName = "Hungarian";
                    break;
                case ENhLanguage.NhLang_ROMD:
                    CodeName = "ro-RO";
                    FriendlyName = "Romanian";
                    break;
                case ENhLanguage.NhLang_SLRO:
                    CodeName = "sl-SI";
                    FriendlyName = "Slovenian";
                    break;
                case ENhLanguage.NhLang_SVSE:
                    CodeName = "sv-SE";
                    FriendlyName = "Swedish";
                    break;
                case ENhLanguage.NhLang_TRTR:
                    CodeName = "tr-TR";
                    FriendlyName = "Turkish";
                    break;
                case ENhLanguage.NhLang_UKUA:
                    CodeName = "uk-UA";
                    FriendlyName = "Ukrainian";
                    break;
                case ENhLanguage.NhLang_ARAE:
                    CodeName = "ar-AE";
                    FriendlyName = "العربية";
                    break;
                case ENhLanguage.NhLang_CSCS:
                    CodeName = "cs-CS";
                    FriendlyName = "Czech";
                    break;
                case ENhLanguage.NhLang_IDID:
                    CodeName = "id-ID";
                    FriendlyName = "Indonesian";
                    break;
                case ENhLanguage.NhLang_THTH:
                    CodeName = "th-TH";
                    FriendlyName = "Thai";
                    break;
                case ENhLanguage.NhLang_VIVI:
                    CodeName = "vi-VI";
                    FriendlyName = "Vietnamese";
                    break;
            }
        }

        /// <summary>
        /// Returns null when ELang was never set.
        /// </summary>
        public override string ToString()
        {
            return FriendlyName;
        }

        /// <summary>
        /// Any non-Language object, including null, yields false; otherwise only the enum values
        /// are compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            Language other = obj as Language;
            return other != null && this.ELang == other.ELang;
        }

        /// <summary>
        /// Uses the enum's integer value, consistent with Equals comparing ELang alone.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)this.ELang;
        }
    }
}
