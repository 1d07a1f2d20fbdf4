/*
 * Collects the shared constants for license handling: the SKU prefix and the bundle list, which
 * holds only Toolkit; the root, extensions, force and debug folders; the development marker file
 * name; the '~' separator used in entry names; and the INVALID and FREE key markers.
 */
using Crestron.SimplSharp;

namespace SOLNOTEC.License
{
    public static class SOLNOTECLicensePaths
    {
        public const string cBundlePrefix = "SOLNOTEC.SOLNOTEC.";

        public const string cToolkit = "Toolkit";

        public static readonly string[] cBundles = new string[]
        {
                "Toolkit"
        };

        public const string cRoot = "/user/Data/ThirdParty/SOLNOTEC";

        public const string cExtensions = "/user/Data/ThirdParty/SOLNOTEC/extensions";

        public const string cForce = "/user/Data/ThirdParty/SOLNOTEC/force";

        public const string cDebug = "/user/Data/ThirdParty/SOLNOTEC/debug";

        public const string cDevelopment = "SOLNOTEC.Development.flag";

        public const string cSiteSku = "SOLNOTEC.SOLNOTEC.Site";

        public const string cAll = "ALL";

        public const char Separator = '~';

        public const string cBadKey = "INVALID";

        public const string cFreeKey = "FREE";
    }
}
