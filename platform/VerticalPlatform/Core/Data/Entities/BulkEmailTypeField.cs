namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A user field of a bulk e-mail type: its options are the type's subscriptions.</summary>
	public class BulkEmailTypeField
	{
		public int Id { get; set; }
		public int BulkEmailTypeId { get; set; }
		public int FieldId { get; set; }
	}
}
