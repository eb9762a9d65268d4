/*
 * Shared constants for guided browse links: URL selection values and display labels for the all
 * and special-character index entries; the private constructor prevents instances.
 */
namespace ObmeMex.Modules.GuidedBrowse
{
    public sealed class GuidedBrowseConstants
    {
        public const string SpecialCharactorText = "num";
        public const string AllCharactorsText = "all";
        public const char SpecialCharactorSymbol = '#';
        public const string AllCharactorsSymbol = "All";
        public const string SegmentLinkText = "seg";
        public const string OptionLinkText = "opl";

        private GuidedBrowseConstants()
        { }
    }
}
