namespace VerticalPlatform.Core.Data.CompositeEntities
{
	public class FixedGuidedBrowseInformation
	{
	}
}
