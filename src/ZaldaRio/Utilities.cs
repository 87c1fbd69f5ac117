/*
 * Offers static helpers shared across the program: proxy credentials from the RPC settings file,
 * Base64 transport for display names and keys, decoding back, and a null-tolerant case-insensitive
 * substring test. The encode helpers pass the static IsUnicodeSpecialString field by reference
 * into the checks. Each check therefore overwrites that shared flag before its value is copied to
 * the caller's ref argument. The logic mirrors UnicodeConversionUtility, except that the key check
 * ignores regex failures for a few punctuation characters.
 */
using ZaldaRio;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZaldaRio
{
    static class Utilities
    {
        /// <summary>
        /// Built once by the static initializer, the first time the class is used.
        /// </summary>
        static AlmeVio.IniFile ini = new AlmeVio.IniFile(RPCConstants.RPC_INI_FILE_NAME);
        public static bool IsUnicodeSpecialString = false;
        public static void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            // Credentials are read only for proxytype "1" or "2". For any other value the caller's
            // ref strings keep whatever they held.
            string Proxy_Type = ini.Read("proxytype", "Proxy Settings");
            if (Proxy_Type == "1" || Proxy_Type == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }
        public static string ConvertToBase64(string HostDes, ref bool IsUnicodeString) //can use only for Machine Display Name parameter
        {
            // The static field is passed by reference, so the check updates it directly, and its
            // value is then copied to the caller.
            if (IsSpecialCharacter(HostDes, ref IsUnicodeSpecialString) == true)
            {
                var byteOld = System.Text.Encoding.UTF8.GetBytes(HostDes);
                IsUnicodeString = IsUnicodeSpecialString;
                return Convert.ToBase64String(byteOld);
            }
            else
            {
                IsUnicodeString = false;
                return HostDes;
            }
        }
        public static string ConvertToBase64ForPK(string HostKey, ref bool IsUnicodeString)
        {
            if (IsSpecialCharacterForPK(HostKey, ref IsUnicodeSpecialString) == true)
            {
                var byteOld = Encoding.UTF8.GetBytes(HostKey);
                IsUnicodeString = IsUnicodeSpecialString;
                return Convert.ToBase64String(byteOld);
            }
            else
            {
                // On the plain path the caller's flag is explicitly reset to false, unlike
                // UnicodeConversionUtility.ConvertToBase64ForPK.
                IsUnicodeString = false;
                return HostKey;
            }
        }
        public static void EncryptHostKey(string Hostkey, ref string encPwd)
        {
            // Special keys get two rounds of Base64, others one, as in
            // UnicodeConversionUtility.EncryptHostKey.
            if (IsSpecialCharacterForPK(Hostkey, ref IsUnicodeSpecialString) == true)
            {
                string data = Convert.ToBase64String(Encoding.UTF8.GetBytes(Hostkey));
                byte[] encData_byte = Encoding.UTF8.GetBytes(data);
                string encodedData = Convert.ToBase64String(encData_byte, Base64FormattingOptions.None);
                encPwd = encodedData;
            }
            else
            {
                byte[] encData_byte = Encoding.UTF8.GetBytes(Hostkey);
                string encodedData = Convert.ToBase64String(encData_byte, Base64FormattingOptions.None);
                encPwd = encodedData;
            }
        }
        static bool IsLetterWithDiacritics(char c)
        {
            string normalized = c.ToString().Normalize(NormalizationForm.FormD);
            return normalized.Length > 1 && char.IsLetter(normalized[0]) && normalized.Skip(1).All(c2 => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c2) == System.Globalization.UnicodeCategory.NonSpacingMark);
        }
        public static bool IsSpecialCharacter(string hostDes, ref bool IsUnicodeSpecialString)
        {
            bool bRegMatch = false;
            bool isUnicodeSpecialString = false;
            Regex regex = new Regex(@"^[a-zA-Z0-9_ '-]+$");
            // A regex failure makes the first loop pass return true. An empty string skips the
            // loop and returns false, leaving the ref flag untouched.
            if (!regex.IsMatch(hostDes))
                bRegMatch = true;
            var chArr = hostDes.ToCharArray();
            foreach (char ch in chArr)
            {
                if (char.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.OtherLetter || bRegMatch || IsLetterWithDiacritics(ch)) //character types are stored in an enumeration called UnicodeCategory.
                {
                    isUnicodeSpecialString = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    isUnicodeSpecialString = false;
                    IsUnicodeSpecialString = false;
                }
            }
            return isUnicodeSpecialString;
        }
        public static bool IsSpecialCharacterForPK(string PK, ref bool IsUnicodeSpecialString)
        {
            bool bRegMatch = false;
            bool isUnicodeSpecialString = false;
            // The whitelist has no space or '?'. A key failing it still counts as plain if it
            // holds "-", a double quote, "[", "]" or "/".
            Regex regex = new Regex(@"^[A-Za-z0-9/!/@/#/$/%/^/&/*" + @"/(/)/{/}/;/:/'/</,/>/./\/=/+/`/~/_/-]+$");
            if (!regex.IsMatch(PK))
            {
                // Example: "my key" fails the regex with none of these characters, so it is
                // special and gets Base64. "my key-1" fails too but contains "-", so only the
                // OtherLetter, diacritic and "|" tests decide, and it stays plain.
                if (PK.Contains("-") || PK.Contains("\"") || PK.Contains("[") || PK.Contains("]") || PK.Contains("/"))
                    bRegMatch = false;
                else
                    bRegMatch = true;
            }
            var chArr = PK.ToCharArray();
            foreach (char ch in chArr)
            {
                // Any "|" forces Base64 no matter what the regex concluded.
                if (char.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.OtherLetter || bRegMatch || IsLetterWithDiacritics(ch) || PK.Contains("|")) //character types are stored in an enumeration called UnicodeCategory.
                {
                    isUnicodeSpecialString = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    isUnicodeSpecialString = false;
                    IsUnicodeSpecialString = false;
                }
            }
            return isUnicodeSpecialString;
        }
        /// <summary>
        /// Same steps and fallbacks as UnicodeConversionUtility.ConvertFromBase64: decode only
        /// Base64-shaped input, and return the original when the result is empty or garbled.
        /// </summary>
        public static string ConvertFromBase64(string machineName, string Flag5 = "0")
        {
            string machineDescription = string.Empty;
            try
            {
                if (IsBase64Encoded(machineName))
                {
                    string textToConvert = machineName.Trim().Replace(" ", "+");
                    if ((textToConvert.Length % 4) > 0)
                        textToConvert = textToConvert.PadRight(textToConvert.Length + 4 - textToConvert.Length % 4, '=');
                    Byte[] results = Convert.FromBase64String(textToConvert);
                    machineDescription = System.Text.Encoding.UTF8.GetString(results);
                    if (machineDescription == string.Empty || machineDescription.Contains("\uEBB5") || machineDescription.Contains("�"))
                        machineDescription = machineName;
                }
                else
                    machineDescription = machineName;
            }
            catch (Exception ex)
            { AlmeVio.Log.WriteErrorLog("Error while converting from base64 to special character in CheckForBase64Encoding(). Error : " + ex?.Message); machineDescription = machineName; }
            return machineDescription;
        }
        static bool IsBase64Encoded(string machineName)
        {
            try
            {
                string sMachName = machineName.Trim();
                string FullTrim = sMachName.Replace(" ", string.Empty);
                return (sMachName.Length % 4 == 0) && Regex.IsMatch(FullTrim, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Extension method. A null source makes the null-conditional comparison false instead of
        /// throwing. The default comparison is ordinal and case-insensitive.
        /// </summary>
        public static bool ContainsWithIgnoreCase(this string source, string toCheck,StringComparison comp=StringComparison.OrdinalIgnoreCase)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
