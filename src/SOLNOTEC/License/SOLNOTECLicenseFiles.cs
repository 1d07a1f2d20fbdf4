/*
 * Builds, parses and manages license entry file names, where each name packs a key, a SKU and an
 * optional id, version and bundle joined by '~'. The sanitizers fileKey, fileId and fileVersion
 * clean each part before entryName assembles it, and parse splits a name back into a SkuKey. Other
 * helpers create the folder tree, write empty flag files, list and delete entries, and read the
 * driver version and licenseRequired setting from the assembly's embedded .clz resource. File
 * errors go to onException and are replaced with empty or false results.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public static class SOLNOTECLicenseFiles
    {
        public static Action<string> onConsole;

        public static Action<string, Exception> onException;

        /// <summary>
        /// An exception at any step skips the remaining folders and is reported through
        /// onException.
        /// </summary>
        public static void ensureDirs()
        {
            onConsole?.Invoke(nameof(ensureDirs));
            try
            {
                SOLNOTECFile.EnsureDirectory("/user/Data/ThirdParty/SOLNOTEC");
                SOLNOTECFile.EnsureDirectory("/user/Data/ThirdParty/SOLNOTEC/extensions");
                SOLNOTECFile.EnsureDirectory("/user/Data/ThirdParty/SOLNOTEC/debug");
            }
            catch (Exception ex)
            {
                onException?.Invoke("ensureDirs", ex);
            }
        }

        /// <summary>
        /// Each delete reports its own error and the loop continues, but an error while listing
        /// ends the whole clear.
        /// </summary>
        public static void clearFolder(string folder)
        {
            onConsole?.Invoke("clearFolder " + folder);
            try
            {
                foreach (string name in SOLNOTECFile.List(folder, "*"))
                {
                    delete(folder, name);
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("clearFolder", ex);
            }
        }

        /// <summary>
        /// Joins the sanitized parts with '~', keeping the key first and the SKU second. Trailing
        /// empty parts are dropped, but inner empty ones are kept: key ab-12, SKU S, no id and
        /// version 1.0 give "AB-12~S~~1.0". A bundle counts only if it appears in cBundles, and
        /// then all five parts are written.
        /// </summary>
        public static string entryName(string sku, string key, string id = "", string version = "", string bundle = "")
        {
            onConsole?.Invoke(string.Concat(new string[]
            {
                "entryName ",
                    sku,
                    " ",
                    id,
                    " ",
                    version,
                    " ",
                    bundle
            }));
            string text = fileKey(key) + '~' + sku;
            string text2 = fileId(id);
            string text3 = fileVersion(version);
            string b = isBundle(bundle) ? bundle : string.Empty;
            string result;
            if (b != string.Empty)
            {
                result = string.Concat(new string[]
                {
                    text,
                        "~",
                        text2,
                        "~",
                        text3,
                        "~",
                        b
                });
            }
            else if (text3 != string.Empty)
            {
                result = text + '~' + text2 + '~' + text3;
            }
            else if (text2 != string.Empty)
            {
                result = text + '~' + text2;
            }
            else
            {
                result = text;
            }
            return result;
        }

        /// <summary>
        /// Keeps only digits and periods, capped at 16 kept characters, so " v1.2.3-beta" gives
        /// "1.2.3".
        /// </summary>
        public static string fileVersion(string version)
        {
            onConsole?.Invoke("fileVersion");
            string text = string.Empty;
            string text2 = (version ?? string.Empty).Trim();
            for (int i = 0; i < text2.Length; i++)
            {
                char c = text2[i];
                if (text.Length == 16)
                {
                    break;
                }
                if (c == '.' || (c >= '0' && c <= '9'))
                {
                    text += c.ToString();
                }
            }
            return text;
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, with case preserved, up to 32 kept characters, so
        /// "abc-123 x" gives "abc123x".
        /// </summary>
        public static string fileId(string id)
        {
            onConsole?.Invoke("fileId");
            string text = string.Empty;
            string text2 = (id ?? string.Empty).Trim();
            for (int i = 0; i < text2.Length; i++)
            {
                char c = text2[i];
                if (text.Length == 32)
                {
                    break;
                }
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
                {
                    text += c.ToString();
                }
            }
            return text;
        }

        /// <summary>
        /// Uppercases the key and accepts only hex digits and hyphens, up to 64 characters; any
        /// other character, or a longer key, becomes INVALID. For example, " ab-cd " gives "AB-CD"
        /// and "AB-CG" gives INVALID. A null or empty key passes as the empty string.
        /// </summary>
        public static string fileKey(string key)
        {
            onConsole?.Invoke("fileKey");
            string text = (key ?? string.Empty).Trim().ToUpper();
            string result;
            if (text.Length > 64)
            {
                result = "INVALID";
            }
            else
            {
                string text2 = text;
                for (int i = 0; i < text2.Length; i++)
                {
                    char c = text2[i];
                    if (c != '-')
                    {
                        if (c < '0' || c > '9')
                        {
                            if (c < 'A' || c > 'F')
                            {
                                return "INVALID";
                            }
                        }
                    }
                }
                result = text;
            }
            return result;
        }

        /// <summary>
        /// Free entries use an empty key, so the entry part starts with '~'. "FREE" + "~S~id" gives
        /// "FREE~S~id", which parse reads back with key FREE.
        /// </summary>
        public static string freeName(string sku, string id = "", string version = "")
        {
            onConsole?.Invoke("freeName " + sku + " " + id + " " + version);
            return "FREE" + entryName(sku, string.Empty, id, version, string.Empty);
        }

        /// <summary>
        /// Only well-formed entries count, and the key must be exactly FREE in upper case.
        /// </summary>
        public static bool isFree(SkuKey sk)
        {
            onConsole?.Invoke("isFree " + sk.sku);
            return sk.isEntry && string.Equals(sk.key, "FREE", StringComparison.Ordinal);
        }

        public static string siteName(string key)
        {
            onConsole?.Invoke("siteName");
            return entryName("SOLNOTEC.SOLNOTEC.Site", key, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Membership is an exact, case-sensitive match against cBundles.
        /// </summary>
        public static bool isBundle(string bundle)
        {
            onConsole?.Invoke("isBundle " + bundle);
            return !string.IsNullOrEmpty(bundle) && Array.IndexOf<string>(SOLNOTECLicensePaths.cBundles, bundle) >= 0;
        }

        public static string bundleSku(string bundle)
        {
            onConsole?.Invoke("bundleSku " + bundle);
            string result;
            if (!isBundle(bundle))
            {
                result = string.Empty;
            }
            else
            {
                result = "SOLNOTEC.SOLNOTEC." + bundle;
            }
            return result;
        }

        /// <summary>
        /// Reverses bundleSku: it returns the bundle whose prefixed SKU equals sku exactly, or the
        /// empty string.
        /// </summary>
        public static string bundleOfSku(string sku)
        {
            onConsole?.Invoke("bundleOfSku " + sku);
            string[] cBundles = SOLNOTECLicensePaths.cBundles;
            for (int i = 0; i < cBundles.Length; i++)
            {
                string text = cBundles[i];
                if (string.Equals(sku, "SOLNOTEC.SOLNOTEC." + text, StringComparison.Ordinal))
                {
                    return text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// An unknown bundle gives an empty SKU, so the name is just the cleaned key followed by
        /// '~'.
        /// </summary>
        public static string bundleName(string bundle, string key)
        {
            onConsole?.Invoke("bundleName " + bundle);
            return entryName(bundleSku(bundle), key, string.Empty, string.Empty, string.Empty);
        }

        public static void writeFlag(string folder, string name)
        {
            onConsole?.Invoke("writeFlag " + folder + " " + name);
            WriteIfAbsent(folder, name);
        }

        /// <summary>
        /// Never overwrites: an existing file keeps its contents, and otherwise an empty file is
        /// written atomically.
        /// </summary>
        private static void WriteIfAbsent(string folder, string name)
        {
            onConsole?.Invoke("writeIfAbsent " + folder + " " + name);
            try
            {
                if (SOLNOTECFile.Exists(folder, name))
                {
                    return;
                }
                SOLNOTECFile.WriteAtomic(folder, name, string.Empty);
            }
            catch (Exception ex)
            {
                onException?.Invoke("writeIfAbsent", ex);
            }
        }

        public static void delete(string folder, string name)
        {
            onConsole?.Invoke("delete " + folder + " " + name);
            try
            {
                SOLNOTECFile.Delete(folder, name);
            }
            catch (Exception ex)
            {
                onException?.Invoke("delete", ex);
            }
        }

        /// <summary>
        /// Splits on '~'; two to five parts count as an entry, with the key first and the SKU
        /// second, and "K~S~~1.0" gives an empty id and version 1.0. Any other count, such as a
        /// plain "readme.txt", yields isEntry false, the whole name as the SKU and an empty key.
        /// </summary>
        public static SkuKey parse(string name)
        {
            onConsole?.Invoke("parse " + name);
            string[] array = (name ?? string.Empty).Split(new char[]
            {
                '~'
            });
            bool flag = array.Length >= 2 && array.Length <= 5;
            return new SkuKey
            {
                sku = (flag ? array[1] : (name ?? string.Empty)),
                key = (flag ? array[0] : string.Empty),
                id = ((flag && array.Length >= 3) ? array[2] : string.Empty),
                version = ((flag && array.Length >= 4) ? array[3] : string.Empty),
                bundle = ((flag && array.Length == 5) ? array[4] : string.Empty),
                isEntry = flag
            };
        }

        public static List<SkuKey> ListKeys(string folder)
        {
            onConsole?.Invoke("list " + folder);
            List<SkuKey> list = new List<SkuKey>();
            try
            {
                foreach (string name in SOLNOTECFile.List(folder, "*"))
                {
                    list.Add(parse(name));
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("list", ex);
            }
            return list;
        }

        public static string driverVersion(Assembly assembly)
        {
            onConsole?.Invoke("driverVersion");
            // Takes the first three-part number anywhere in the manifest, e.g. "1.4.12". An empty
            // manifest yields the empty string.
            Match match = Regex.Match(ReadManifest(assembly), "([0-9]+\\.[0-9]+\\.[0-9]+)");
            string result;
            if (!match.Success)
            {
                result = string.Empty;
            }
            else
            {
                result = match.Groups[1].Value;
            }
            return result;
        }

        public static bool? licenseRequired(Assembly assembly)
        {
            onConsole?.Invoke("licenseRequired");
            // Matches licenseRequired followed by non-word characters and true or false, in any
            // case, e.g. "licenseRequired": true. Returns null when the setting is absent.
            Match match = Regex.Match(ReadManifest(assembly), "licenseRequired\\W+(true|false)", RegexOptions.IgnoreCase);
            bool? result;
            if (!match.Success)
            {
                result = null;
            }
            else
            {
                result = new bool?(string.Equals(match.Groups[1].Value, "true", StringComparison.OrdinalIgnoreCase));
            }
            return result;
        }

        private static string ReadManifest(Assembly assembly)
        {
            onConsole?.Invoke("readManifest");
            try
            {
                // Matches by suffix so that a resource name with a namespace prefix, e.g.
                // "A.B.Driver.clz" for assembly Driver, is still found. The first such resource
                // wins, and no match gives the empty string.
                string text = assembly.GetName().Name + ".clz";
                foreach (string text2 in assembly.GetManifestResourceNames())
                {
                    if (text2.EndsWith(text, StringComparison.OrdinalIgnoreCase))
                    {
                        using (Stream manifestResourceStream = assembly.GetManifestResourceStream(text2))
                        {
                            using (StreamReader streamReader = new StreamReader(manifestResourceStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("readManifest", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Development mode is just the presence of the marker file in the root folder.
        /// </summary>
        public static bool isDevelopment()
        {
            onConsole?.Invoke("isDevelopment");
            try
            {
                return SOLNOTECFile.Exists("/user/Data/ThirdParty/SOLNOTEC", "SOLNOTEC.Development.flag");
            }
            catch (Exception ex)
            {
                onException?.Invoke("isDevelopment", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true if either the SKU's own file or the shared all.debug file is in the given
        /// folder. Errors give false.
        /// </summary>
        public static bool flagExists(string folder, string sku)
        {
            onConsole?.Invoke("flagExists " + folder + " " + sku);
            try
            {
                if (SOLNOTECFile.Exists(folder, sku))
                {
                    return true;
                }
                if (SOLNOTECFile.Exists(folder, "all.debug"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("flagExists", ex);
            }
            return false;
        }
    }
}
