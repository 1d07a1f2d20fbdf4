/*
 * Reads the control system's version once through the console command "version -r" and answers
 * whether it is at least a given major.minor. Results are cached in static fields under a lock.
 * After a successful parse no more commands are sent, and after three unsuccessful tries the
 * version stays unknown.
 */
using System;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;

namespace SOLNOTEC.License
{
    public static class SOLNOTECHomeVersion
    {
        public static Action<string> onConsole;

        public static Action<string, Exception> onException;

        private static int majorVersion;

        private static int minorVersion;

        private static int attempts;

        private static readonly object syncRoot = new object();

        private static string versionText = string.Empty;

        public static string version()
        {
            onConsole?.Invoke(nameof(version));
            lock (syncRoot)
            {
                CheckVersion();
                return versionText;
            }
        }

        /// <summary>
        /// With no version known, this returns the caller's unknown value. Otherwise it compares
        /// major first: version 4.1 satisfies atLeast(4, 1) and atLeast(3, 9) but not atLeast(4,
        /// 2).
        /// </summary>
        public static bool atLeast(int major, int minor, bool unknown = false)
        {
            onConsole?.Invoke(string.Format("atLeast: {0} {1}", major, minor));
            bool result;
            lock (syncRoot)
            {
                CheckVersion();
                if (versionText == string.Empty)
                {
                    result = unknown;
                }
                else
                {
                    result = ((majorVersion > major) || (majorVersion == major && minorVersion >= minor));
                }
            }
            return result;
        }

        private static void CheckVersion()
        {
            // Every call to version or atLeast retries until text is found or three attempts are
            // used. Attempts that throw count too.
            if (versionText != string.Empty || attempts >= 3)
            {
                return;
            }
            attempts++;
            onConsole?.Invoke(string.Format("check {0}", attempts));
            try
            {
                string output = string.Empty;
                bool sent = CrestronConsole.SendControlSystemCommand("version -r", ref output);
                Match match = ParseVersion(output);
                onConsole?.Invoke(string.Format("result {0} {1}", sent, match.Success));
                if (match.Success)
                {
                    majorVersion = int.Parse(match.Groups[2].Value);
                    minorVersion = int.Parse(match.Groups[3].Value);
                    versionText = match.Groups[1].Value;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Home version", ex);
            }
        }

        /// <summary>
        /// Tries each known prefix in turn and returns the first match. Group 1 is the full dotted
        /// version, and groups 2 and 3 are major and minor, so "VERSION:  1.2.3" yields text 1.2.3,
        /// major 1 and minor 2. Null output matches nothing.
        /// </summary>
        private static Match ParseVersion(string output)
        {
            onConsole?.Invoke("ParseVersion");
            Match result = Match.Empty;
            string[] prefixes = new string[]
            {
                    "VERSION:  ",
                    "Crestron Simpl+ Version: "
            };
            foreach (string prefix in prefixes)
            {
                result = Regex.Match(output ?? string.Empty, Regex.Escape(prefix) + "(([0-9]+)\\.([0-9]+)[0-9.]*)");
                if (result.Success)
                {
                    break;
                }
            }
            return result;
        }
    }
}
