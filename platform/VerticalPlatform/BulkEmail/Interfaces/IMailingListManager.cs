namespace VerticalPlatform.BulkEmail.Interfaces
{
	/// <summary>A bulk e-mail provider's mailing lists: who is subscribed to which list.</summary>
	public interface IMailingListManager
	{
		void ChangeUserSubscription(string listId, string email, string name, bool subscribe);

		void UpdateSubscriberEmail(string listId, string oldEmail, string newEmail, string name);
	}
}
