/*
 * Answers three lookups on hex tag strings for the decoder views: a display name, whether the
 * value is text, and whether the tag is constructed. Names and text tags come from fixed tables
 * held by the shared Instance. The lookups compare strings exactly, so tags must be upper-case as
 * HexString writes them. IsComplex instead reads the tag's first byte.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// The tag dictionary of the views: names of EMV tags and of the tags the IFX messages use, and which
    /// tags hold text. Tags are upper-case hex.
    /// </summary>
    public class EmvTagsBase
    {
        /// <summary>
        /// The one shared instance. Nothing shown changes its tables after construction, so callers
        /// may use it in any order.
        /// </summary>
        public static readonly EmvTagsBase Instance = new EmvTagsBase();

        /// <summary>
        /// Keys are the whole tag, multi-byte tags included, as upper-case hex, e.g. "9F02"; a tag
        /// not listed gets an empty name from GetTagName.
        /// </summary>
        private readonly Dictionary<string, string> FNames = new Dictionary<string, string>
        {
            {"4F", "Application Identifier (AID)"}, {"50", "Application Label"},
            {"57", "Track 2 Equivalent Data"}, {"5A", "Application PAN"}, {"5F20", "Cardholder Name"},
            {"5F24", "Application Expiration Date"}, {"5F25", "Application Effective Date"},
            {"5F28", "Issuer Country Code"}, {"5F2A", "Transaction Currency Code"},
            {"5F2D", "Language Preference"}, {"5F34", "PAN Sequence Number"}, {"61", "Application Template"},
            {"6F", "FCI Template"}, {"70", "READ RECORD Response Template"},
            {"77", "Response Message Template Format 2"}, {"80", "Response Message Template Format 1"},
            {"82", "Application Interchange Profile"}, {"84", "DF Name"}, {"87", "Application Priority Indicator"},
            {"88", "Short File Identifier"}, {"8A", "Authorisation Response Code"}, {"8C", "CDOL1"},
            {"8D", "CDOL2"}, {"8E", "CVM List"}, {"8F", "CA Public Key Index"},
            {"90", "Issuer Public Key Certificate"}, {"91", "Issuer Authentication Data"},
            {"94", "Application File Locator"}, {"95", "Terminal Verification Results"}, {"9A", "Transaction Date"},
            {"9C", "Transaction Type"}, {"9F02", "Amount, Authorised"}, {"9F03", "Amount, Other"},
            {"9F07", "Application Usage Control"}, {"9F08", "Application Version Number"},
            {"9F0D", "Issuer Action Code - Default"}, {"9F0E", "Issuer Action Code - Denial"},
            {"9F0F", "Issuer Action Code - Online"}, {"9F10", "Issuer Application Data"},
            {"9F12", "Application Preferred Name"}, {"9F1A", "Terminal Country Code"},
            {"9F1C", "Terminal Identification"}, {"9F1E", "IFD Serial Number"}, {"9F26", "Application Cryptogram"},
            {"9F27", "Cryptogram Information Data"}, {"9F33", "Terminal Capabilities"}, {"9F34", "CVM Results"},
            {"9F35", "Terminal Type"}, {"9F36", "Application Transaction Counter"},
            {"9F37", "Unpredictable Number"}, {"9F38", "PDOL"}, {"9F4E", "Merchant Name and Location"},
            {"9F66", "Terminal Transaction Qualifiers"}, {"A5", "FCI Proprietary Template"},
            {"BF0C", "FCI Issuer Discretionary Data"}, {"1FB002", "Message Kind"}, {"1FA002", "Request ID"},
            {"1FA003", "MAC"}, {"9FFA01", "Terminal ID"}, {"DFFF00", "PSE Status"}
        };

        /// <summary>
        /// Tags whose value DrawTags shows as code page 1251 text with NULs removed, instead of as
        /// hex.
        /// </summary>
        private readonly HashSet<string> FAlpha = new HashSet<string>
        {
            "50", "5F20", "5F2D", "8A", "9F12", "9F1C", "9F1E", "9F4E", "1FA002"
        };

        /// <summary>
        /// Unknown tags have an empty name.
        /// </summary>
        public string GetTagName(string tag)
        {
            string name;
            // An empty name, not null, so a display row always gets a string.
            return FNames.TryGetValue(tag, out name) ? name : "";
        }

        public bool IsAlpha(string tag)
        {
            return FAlpha.Contains(tag);
        }

        /// <summary>
        /// Constructed tags (bit 6 of the first byte set) hold further data objects.
        /// </summary>
        public bool IsComplex(string tag)
        {
            // Only the first byte counts. 70 is 0111 0000 with bit 0x20 set, so it is constructed;
            // 5A is 0101 1010 with it clear, so it is primitive. A tag shorter than two characters
            // counts as primitive, and non-hex first characters make byte.Parse throw
            // FormatException.
            return tag.Length >= 2 && (byte.Parse(tag.Substring(0, 2), NumberStyles.AllowHexSpecifier) & 0x20) != 0;
        }
    }
}
