namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Kinds of contact entries.</summary>
	public enum ContactType
	{
		Website = 1,
	}
}
