namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>How a fixed guided browse level lists its options.</summary>
	public enum ListType
	{
		Alphabetical = 1,
		AlphabeticalIndex = 1,
		Alphabet = 1,
		Indexed = 1,
		MegaMenu = 2,
		Dropdown = 3,
		OptionList = 3,
		Selection = 3,
	}
}
