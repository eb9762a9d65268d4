namespace ObmeMex.Modules.GuidedBrowse
{
	using VerticalPlatform.Core.Data.CompositeEntities;

	/// <summary>
	/// The fixed guided browse factory.
	/// </summary>
	public class FixedGuidedBrowseFactory
	{
		/// <summary>
		/// Returns a dynamic of static fixed guided browse display instance based on 
		/// the defn of this fixed browse
		/// </summary>
		/// <param name="fixedGuidedBrowseInfo">Fixed guided browse entity</param>
		/// <returns>fixedGuidedBrowse display instance</returns>
		public static FixedGuidedBrowseDisplay GetFixedGuidedBrowseDisplay(FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
		{
			// Only one of the two branches assigns this, so the result is never null when the
			// method returns.
			FixedGuidedBrowseDisplay fixedGuidedBrowseDisplay = null;
			// Throws NullReferenceException if the info or its FixedGuidedBrowse is null; no null
			// check is made here.
			if (fixedGuidedBrowseInfo.FixedGuidedBrowse.IsDynamic)
			{
				fixedGuidedBrowseDisplay = new DynamicFixedGuidedBrowse(fixedGuidedBrowseInfo);
			}
			else
			{
				fixedGuidedBrowseDisplay = new StaticFixedGuidedBrowse(fixedGuidedBrowseInfo);
			}

			return fixedGuidedBrowseDisplay;
		}
	}
}
