// Stand-in for LanguageManagerCOMLib, the maker's language COM server, which cannot be had here.
// One language for the whole machine (English at first), shared by every LanguageManagerCOMClass;
// a change is told to every registered client. Only the members NhSMConfig calls.
using System.Collections.Generic;

namespace LanguageManagerCOMLib
{
    public enum ENhLanguage
    {
        NhLang_FRFR, NhLang_DEDE, NhLang_ZHCN, NhLang_ZHTW, NhLang_ITIT, NhLang_JAJP, NhLang_KOKR, NhLang_RURU,
        NhLang_PLPL, NhLang_PTPT, NhLang_ESES, NhLang_ENUS, NhLang_DADK, NhLang_NLNL, NhLang_HUHU, NhLang_ROMD,
        NhLang_SLRO, NhLang_SVSE, NhLang_TRTR, NhLang_UKUA, NhLang_ARAE, NhLang_CSCS, NhLang_IDID, NhLang_THTH,
        NhLang_VIVI
    }

    public interface ILanguageNotificationClient
    {
        void LanguageChanged(ENhLanguage eLanguage);
    }

    public interface ILanguageManager
    {
        void RegisterNotificationClient(ILanguageNotificationClient client);
        void UnregisterNotificationClient(ILanguageNotificationClient client);
        void GetNhLanguage(out ENhLanguage eLanguage);
        void SetNhLanguage(ENhLanguage eLanguage);
    }

    public class LanguageManagerCOMClass : ILanguageManager
    {
        static ENhLanguage s_language = ENhLanguage.NhLang_ENUS;
        static readonly List<ILanguageNotificationClient> s_clients = new List<ILanguageNotificationClient>();

        public void RegisterNotificationClient(ILanguageNotificationClient client) { lock (s_clients) s_clients.Add(client); }
        public void UnregisterNotificationClient(ILanguageNotificationClient client) { lock (s_clients) s_clients.Remove(client); }
        public void GetNhLanguage(out ENhLanguage eLanguage) { eLanguage = s_language; }

        public void SetNhLanguage(ENhLanguage eLanguage)
        {
            ILanguageNotificationClient[] clients;
            lock (s_clients)
            {
                if (s_language == eLanguage)
                    return;
                s_language = eLanguage;
                clients = s_clients.ToArray();
            }
            foreach (ILanguageNotificationClient client in clients)
                client.LanguageChanged(eLanguage);
        }
    }
}
