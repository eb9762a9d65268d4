namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Kinds of lead actions; the number is what the tables store.</summary>
	public enum ActionType
	{
		Referral = 1,
		LeadForm = 2,
		Lead = 2,
		ClickThrough = 3,
		Click = 3,
		Medium = 4,
		WebSite = 1001,
		Website = 1001,
		OfficeSetup = 1002,
		Questionnaire = 1003,
		ClickThroughText = 3,
		CTR = 3,
		Redirect = 3,
		LeadFilter = 2,
		Clickthrough = 3,
		LinkToUrl = 3,
		Form = 2,
	}
}
