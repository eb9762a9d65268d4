namespace VerticalPlatform.Core.Web.Dto.Articles
{
	/// <summary>A section's HTML text (the resource's content).</summary>
	public class TextResource : Resource
	{
		public string Text
		{
			get { return Content; }
		}
	}
}
