using System.Web;

namespace MelraDex.Web
{
	/// <summary>Thrown when a page's content is missing; TransferPageUrl names the page to show instead.</summary>
	public class PageNotFoundException : HttpException
	{
		public string TransferPageUrl { get; set; }
	}
}
