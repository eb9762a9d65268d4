/*
 * The kind of vendor API a RealTimeLeadApiMessage is for, with each member explicitly numbered
 * from 1.
 */
namespace VerticalPlatform.Messaging.Models
{
	public enum VendorApiType
	{
		VendorApiIntergration = 1,
		ClientApi = 2,
		RealTimePrimaryLead = 3,
	}
}
