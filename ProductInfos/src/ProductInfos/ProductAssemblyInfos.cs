/*
 * Holds compile-time string constants that describe the product and its version. The version
 * strings are built by joining the separate major, minor, patch and revision parts, so changing
 * one part updates every derived string. Because these are const, each value is copied into any
 * referencing assembly when that assembly is built.
 */
namespace ProductInfos
{
    internal static class ProductAssemblyInfos
    {
        /////////////////////////////////////////////
        /// Product Release Information
        public const string g_sAssemblyProduct = "SS3";
        public const string g_sAssemblyCompany = "ObroDor COMPUTER INC";
        public const string g_sAssemblyDisplayProductName = "Sonic Suite 3";
        public const string g_sAssemblyWebSite = "rog.briveria.com";

        /////////////////////////////////////////////
        /// Version Control
        public const string g_sAssemblyVersionMajor = "3";
        public const string g_sAssemblyVersionMinor = "6";
        public const string g_sAssemblyVersionPatch = "24";
        public const string g_sAssemblyVersionRevision = "47479";

        /// <summary>
        /// Joins major, minor and patch with dots, giving "3.6.24". The short version below is
        /// built the same way.
        /// </summary>
        public const string g_sAssemblyVersion = g_sAssemblyVersionMajor + "." +
            g_sAssemblyVersionMinor + "." +
            g_sAssemblyVersionPatch;

        public const string g_sAssemblyShortVersion = g_sAssemblyVersionMajor + "." +
            g_sAssemblyVersionMinor + "." +
            g_sAssemblyVersionPatch;

        /// <summary>
        /// Adds the revision as a fourth part, giving "3.6.24.47479".
        /// </summary>
        public const string g_sAssemblyFileVersion = g_sAssemblyVersionMajor + "." +
            g_sAssemblyVersionMinor + "." +
            g_sAssemblyVersionPatch + "." +
            g_sAssemblyVersionRevision;

        /// <summary>
        /// Joins the company and product constants with a dot.
        /// </summary>
        public const string g_sAssemblyAppUserModelID = g_sAssemblyCompany + "." +
            g_sAssemblyProduct;

        public const string g_sAWSSequenceID = "<AWS_SEQUENCE_ID>";
        public const string g_sAWSProgKey = "<AWS_PROG_KEY>";

    }
}
