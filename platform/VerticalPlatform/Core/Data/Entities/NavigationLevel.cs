namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The navigation level a guided browse search group is shown at; the number is what the tables store.</summary>
	public enum NavigationLevel
	{
		Primary = 1,
		First = 1,
		PrimaryIndex = 1,
		Second = 2,
		FirstOrSecondaryIndex = 2,
		Third = 3,
		JumpPageIndex = 3,
	}
}
