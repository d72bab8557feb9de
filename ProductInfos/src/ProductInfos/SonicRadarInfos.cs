// The content of this file is auto-generated.
namespace ProductInfos
{
    static class SonicRadarInfos
    {
        public const string g_sSonicRadarTheme = null;
    }
}
