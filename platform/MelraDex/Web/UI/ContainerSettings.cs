namespace MelraDex.Web.UI
{
	/// <summary>Flags a container sets for the page (analytics and title provider).</summary>
	public class ContainerSettings
	{
		public bool IsWebnalyticsEnabled { get; set; }
		public bool IsTitleProviderContainer { get; set; }
		public bool IsProviderContainer { get; set; }
	}
}
