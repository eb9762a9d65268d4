namespace VerticalPlatform.Core.Data.Dto
{
	/// <summary>Where the popup goes after a submitted page: a page to redirect to (IsRedirect), else the thank-you step's URL.</summary>
	public class LeadFormPopupResponse
	{
		public bool IsRedirect { get; set; }
		public string RedirectUrl { get; set; }
	}
}
