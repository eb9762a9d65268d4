using System.Web;

namespace MelraDex.Web
{
	/// <summary>Thrown when a page's content is missing; TransferPageUrl names the page to show instead.</summary>
	public class PageNotFoundException : HttpException
	{
		public PageNotFoundException()
		{
		}

		public PageNotFoundException(int httpCode, string message, int hr) : base(httpCode, message, hr)
		{
		}

		/// <summary>As the 3-argument form, with the URL of the page to show instead.</summary>
		public PageNotFoundException(int httpCode, string message, int hr, string transferPageUrl) : base(httpCode, message, hr)
		{
			TransferPageUrl = transferPageUrl;
		}

		public string TransferPageUrl { get; set; }
	}
}
