namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A campaign's template kind (the campaign handler's "et").</summary>
	public enum EmailTemplateType
	{
		Html = 1,
		Text = 2,
	}
}
