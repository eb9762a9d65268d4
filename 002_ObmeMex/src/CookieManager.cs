/*
 * Shared string constants: the "mySpecials" name and the "|" value separator.
 */
namespace ObmeMex
{
    internal static class CookieManager
    {
        internal const string ExhibitionVendorSpecialCookieValueSeparator = "|";
        internal const string ExhibitionVendorSpecial = "mySpecials";
    }
}
