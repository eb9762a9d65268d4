namespace VerticalPlatform.BulkEmail.Interfaces
{
	/// <summary>A bulk e-mail provider (the service that sends a site's campaigns to its lists).</summary>
	public interface IBulkEmailProvider
	{
		IMailingListManager GetMailingListManager();
	}
}
