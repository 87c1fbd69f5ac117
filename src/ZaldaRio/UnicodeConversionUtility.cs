/*
 * Provides a lazily created singleton that decides whether names or keys hold anything outside a
 * small ASCII whitelist and, if so, carries them as UTF-8 Base64; it also decodes such values
 * back, with fallbacks. Each check combines a whitelist regex with per-character tests for
 * OtherLetter and for letters that decompose into a base letter plus combining marks. The checks'
 * verdicts drive ConvertToBase64, ConvertToBase64ForPK and EncryptHostKey. ConvertFromBase64
 * decodes only text shaped like Base64 and otherwise hands the input back unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZaldaRio
{
    class UnicodeConversionUtility
    {
        /// <summary>
        /// Private so that instances come only from GetInstance.
        /// </summary>
        private UnicodeConversionUtility()
        {
        }
        private static object _lockObject = new Object();

        private static UnicodeConversionUtility instance = null;
        /// <summary>
        /// Static, so IsSpecialCharacter's latest result is visible to, and overwritten by, every
        /// caller.
        /// </summary>
        public static bool IsUnicodeSpecialString = false;
        public static UnicodeConversionUtility GetInstance
        {
            get
            {
                // Double-checked: the unlocked test skips locking once the instance exists, and
                // the second test inside the lock stops two threads that both saw null from each
                // creating one.
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new UnicodeConversionUtility();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Example: "Lab-PC 01" passes the whitelist and is returned as is, while "Café" becomes
        /// "Q2Fmw6k=", the Base64 of its UTF-8 bytes 43 61 66 C3 A9.
        /// </summary>
        public string ConvertToBase64(string HostDes)
        {
            if (IsSpecialCharacter(HostDes))
            {
                var byteOld = System.Text.Encoding.UTF8.GetBytes(HostDes);
                return Convert.ToBase64String(byteOld);
            }
            else
                return HostDes;
        }
        /// <summary>
        /// bUnicode is only ever set to true here, so the caller must start it at false.
        /// </summary>
        public string ConvertToBase64ForPK(string HostKey, ref bool bUnicode)
        {
            if (IsSpecialCharacterForPK(HostKey))
            {
                var byteOld = Encoding.UTF8.GetBytes(HostKey);
                bUnicode = true;
                return Convert.ToBase64String(byteOld);
            }
            else
                return HostKey;
        }
        /// <summary>
        /// Special keys are Base64-encoded twice, others once. Example: "ab" gives "YWI=", while
        /// "é" gives "w6k=" after the first pass and "dzZrPQ==" after the second.
        /// </summary>
        public void EncryptHostKey(string Hostkey, ref string encPwd)
        {
            if (IsSpecialCharacterForPK(Hostkey))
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
        /// <summary>
        /// Checks a single character after FormD decomposition. Example: "é" splits into "e" plus a
        /// combining acute accent, so it counts; plain "e" stays one character and does not.
        /// </summary>
        bool IsLetterWithDiacritics(char c)
        {
            string normalized = c.ToString().Normalize(NormalizationForm.FormD);
            return normalized.Length > 1 && char.IsLetter(normalized[0]) && normalized.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
        }
        public bool IsSpecialCharacter(string hostDes)
        {
            bool bRegMatch = false;
            Regex regex = new Regex(@"^[a-zA-Z0-9_ '-]+$");
            // Any character outside letters, digits, underscore, space, apostrophe and hyphen
            // makes the first loop pass break with true. For an empty string the loop never runs,
            // so the shared flag keeps its previous value.
            if (!regex.IsMatch(hostDes))
                bRegMatch = true;
            var chArr = hostDes.ToCharArray();
            foreach (char ch in chArr)
            {
                if (char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter || bRegMatch || IsLetterWithDiacritics(ch))
                {
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                    IsUnicodeSpecialString = false;
            }
            return IsUnicodeSpecialString;
        }
        public bool IsSpecialCharacterForPK(string PK)
        {
            bool bRegMatch = false;
            bool isUnicodeSpecialString = false;
            // A wider whitelist of ASCII letters, digits and the punctuation listed in the class.
            // Its result is kept in a local rather than the shared static flag.
            Regex regex = new Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""" + @"/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!regex.IsMatch(PK))
                bRegMatch = true;
            var chArr = PK.ToCharArray();
            foreach (char ch in chArr)
            {
                // Any "|" in the key marks it special even if the regex accepted it.
                if (char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter || bRegMatch || IsLetterWithDiacritics(ch) || PK.Contains("|"))
                {
                    isUnicodeSpecialString = true;
                    break;
                }
                else
                    isUnicodeSpecialString = false;
            }
            return isUnicodeSpecialString;
        }
        public bool IsWindowsSpecialChar(string hostDesc)
        {
            bool retStatus = false;
            try
            {
                // Matches any of \ / : * ? " < > |. An exception, such as one from null input,
                // leaves the result false.
                Regex regex = new Regex("[\\\\/:*?\"/<>|]");
                if (regex.IsMatch(hostDesc))
                    retStatus = true;
            }
            catch (Exception ex)
            {
            }
            return retStatus;
        }
        /// <summary>
        /// Example: "Q2Fmw6k=" decodes to "Café". "TEST" also looks like Base64, but decodes to 4C
        /// 44 93; that is not valid UTF-8 and yields U+FFFD, so the original "TEST" is returned.
        /// </summary>
        public string ConvertFromBase64(string machineName, string Flag5 = "0")
        {
            string machineDescription = string.Empty;
            try
            {
                if (IsBase64Encoded(machineName))
                {
                    // Spaces are restored to '+' before decoding, because the Base64 alphabet
                    // includes '+'.
                    string textToConvert = machineName.Trim().Replace(" ", "+");
                    if ((textToConvert.Length % 4) > 0)
                        textToConvert = textToConvert.PadRight(textToConvert.Length + 4 - textToConvert.Length % 4, '=');
                    Byte[] results = Convert.FromBase64String(textToConvert);
                    machineDescription = System.Text.Encoding.UTF8.GetString(results);
                    // Empty or garbled decodes fall back to the original text, so plain names that
                    // merely look like Base64 are not mangled.
                    if (machineDescription == string.Empty || machineDescription.Contains("\uEBB5") || machineDescription.Contains("�"))
                        machineDescription = machineName;
                }
                else
                    machineDescription = machineName;
            }
            catch (Exception ex)
            {
                AlmeVio.Log.WriteErrorLog("Error while converting from base64 to special character in CheckForBase64Encoding(). Error : " + ex?.Message);
                machineDescription = machineName;
            }
            return machineDescription;
        }
        private bool IsBase64Encoded(string machineName)
        {
            try
            {
                
                string sMachName = machineName.Trim();
                string FullTrim = sMachName.Replace(" ", string.Empty);
                // Requires the trimmed length to be a multiple of 4 and, once inner spaces are
                // dropped, only Base64 alphabet characters followed by at most three '='.
                return (sMachName.Length % 4 == 0) && Regex.IsMatch(FullTrim, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Accepts a string only if decoding it as UTF-8 and re-encoding reproduces it, compared
        /// case-insensitively. Example: "YWI=" gives "ab" and back again, so it passes. Invalid
        /// UTF-8 fails because the substituted characters re-encode differently.
        /// </summary>
        public bool IsBase64(string str)
        {
            // If it's not a multiple of 4, it's not Base64
            if (str.Length % 4 > 0)
                return false;
            try
            {
                // If Base64 contains invalid characters, Convert.FromBase64String() will throw a FormatException
                string receivedValue = Encoding.UTF8.GetString(Convert.FromBase64String(str));
                string encodedValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(receivedValue));
                if (str.Equals(encodedValue, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            catch { }
            return false;
        }
    }
}
