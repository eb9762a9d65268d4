using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>An action with the URL it resolves to.</summary>
	public class ActionInformation
	{
		public Action Action { get; set; }
		public ActionUrl ActionUrl { get; set; }
		public ActionContent ActionContent { get; set; }
	}
}
