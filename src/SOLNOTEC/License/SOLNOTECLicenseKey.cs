/*
 * Derives a license key from a DLL name and a MAC address. Both are uppercased and joined with a
 * hyphen, the UTF-16 bytes are hashed with MD5, and the first 28 hex digits are written as seven
 * hyphen-separated groups of four. MAC reads the controller's address, and errors in either step
 * give an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Crestron.SimplSharp;

namespace SOLNOTEC.License
{
    public static class SOLNOTECLicenseKey
    {
        public static Action<string> onConsole;

        public static Action<string, Exception> onException;

        public static string MAC()
        {
            onConsole?.Invoke(nameof(MAC));
            string result;
            try
            {
                result = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0).ToUpperInvariant();
            }
            catch (Exception ex)
            {
                onException?.Invoke(nameof(MAC), ex);
                result = string.Empty;
            }
            return result;
        }

        public static string getKey(string dll, string mac)
        {
            onConsole?.Invoke("getKey " + dll);
            try
            {
                return FormatKey(HashContent(dll, mac));
            }
            catch (Exception ex)
            {
                onException?.Invoke("getKey", ex);
            }
            return string.Empty;
        }

        private static string HashContent(string dll, string mac)
        {
            onConsole?.Invoke("getContentKey " + dll);
            string s = dll.ToUpperInvariant() + "-" + mac.ToUpperInvariant();
            Encoder encoder = Encoding.Unicode.GetEncoder();
            // UTF-16 takes exactly two bytes per char, so this buffer fits the encoded text
            // exactly.
            byte[] array = new byte[s.Length * 2];
            encoder.GetBytes(s.ToCharArray(), 0, s.Length, array, 0, true);
            string result;
            using (MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider())
            {
                byte[] array2 = md5CryptoServiceProvider.ComputeHash(array);
                StringBuilder stringBuilder = new StringBuilder();
                foreach (byte value in array2)
                {
                    // Two lowercase hex digits per byte give 32 characters from the 16-byte hash.
                    stringBuilder.Append(value.ToString("x2"));
                }
                result = stringBuilder.ToString();
            }
            return result;
        }

        /// <summary>
        /// Copies hash characters 0 through 27 four at a time, with a hyphen after every group but
        /// the last. For example, "0123456789abcdef..." gives "0123-4567-89ab-cdef-...", 34
        /// characters in all. Digits 28 through 31 are dropped, and the input must hold at least 28
        /// characters.
        /// </summary>
        private static string FormatKey(string hash)
        {
            onConsole?.Invoke("encodeClear");
            StringBuilder stringBuilder = new StringBuilder();
            int i;
            for (i = 0; i < 28; i += 4)
            {
                int j;
                for (j = i; j < 4 + i; j++)
                {
                    stringBuilder.Append(hash[j]);
                }
                if (j == 28)
                {
                    break;
                }
                stringBuilder.Append('-');
            }
            return stringBuilder.ToString();
        }
    }
}
