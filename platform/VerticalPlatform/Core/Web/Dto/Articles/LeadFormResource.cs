/*
 * A resource's lead-form settings: linked content and lead type, the redirect and download after
 * submitting, and how the overlay form appears.
 */
namespace VerticalPlatform.Core.Web.Dto.Articles
{
	public class LeadFormResource : Resource
	{
		/// <summary>
		/// This starts as an empty string, while the other text settings start as null.
		/// </summary>
		public string ContentIds { get; set; } = string.Empty;
		public int LeadTypeId { get; set; }
		public int CategoryId { get; set; }
		public string RedirectUrl { get; set; }
		public bool SendConfirmationEmail { get; set; }
		public bool EnableClientSidePaging { get; set; }
		public bool IsRegistrationRequired { get; set; }
		public string DownloadContentUrl { get; set; }
		public string DownloadContentLinkText { get; set; }
		public bool EnableOverlayForm { get; set; }
		public bool EnableOverlayPopupButton { get; set; }
		public string OverlayPopupButtonText { get; set; }
		/// <summary>
		/// The overlay delay and scroll height start at 0 when they are not set.
		/// </summary>
		public int OverlayFormTimeDelay { get; set; }
		public int OverlayFormScrollHeight { get; set; }
	}
}
