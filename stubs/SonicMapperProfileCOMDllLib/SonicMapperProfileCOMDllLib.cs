// Stand-in for SonicMapperProfileCOMDllLib, the maker's profile COM server, which cannot be had here.
// Its settings part hands out, between Initialize and Uninitialize, one settings server: the
// NahimicSettingsControlLib stand-in. Its enhancer and application profile parts keep the settings
// server handed to them. Only the members NhSMConfig calls.
using NahimicSettingsControlLib;

namespace SonicMapperProfileCOMDllLib
{
    public interface SonicMapperNahimicSettingsCOM
    {
        void Initialize();
        void Uninitialize();
        void GetNSInstance(ref object nsInstance);
    }

    public class SonicMapperNahimicSettingsCOMClass : SonicMapperNahimicSettingsCOM
    {
        INSControl _nsInstance;

        public void Initialize() { if (_nsInstance == null) _nsInstance = new NSControl(); }
        public void Uninitialize() { _nsInstance = null; }
        public void GetNSInstance(ref object nsInstance) { nsInstance = _nsInstance; }
    }

    public interface SonicMapperEnhancerProfileCOM
    {
        void SetNSInstance(INSControl nsInstance);
    }

    public interface SonicMapperApplicationProfileCOM
    {
        void SetNSInstance(INSControl nsInstance);
    }

    public class SonicMapperProfileCOMBase
    {
        protected INSControl NSInstance;

        public void SetNSInstance(INSControl nsInstance) { NSInstance = nsInstance; }
    }

    public class SonicMapperEnhancerProfileCOMClass : SonicMapperProfileCOMBase, SonicMapperEnhancerProfileCOM { }

    public class SonicMapperApplicationProfileCOMClass : SonicMapperProfileCOMBase, SonicMapperApplicationProfileCOM { }
}
