namespace ObmeMex.Modules.GuidedBrowse
{
	using System.Collections.Generic;

	using VerticalPlatform.Core.Data.CompositeEntities;

	/// <summary>
	/// The fixed guided browse display.
	/// </summary>
	public abstract class FixedGuidedBrowseDisplay
	{
		/// <summary>
		/// The _fixed guided browse info.
		/// </summary>
		private FixedGuidedBrowseInformation _fixedGuidedBrowseInfo;

		/// <summary>
		/// Initializes a new instance of the <see cref="FixedGuidedBrowseDisplay"/> class.
		/// </summary>
		/// <param name="fixedGuidedBrowseInfo">
		/// The fixed guided browse info.
		/// </param>
		protected FixedGuidedBrowseDisplay(FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
		{
			// The info is stored as given, so changes the caller makes to it later are seen by the
			// display.
			this._fixedGuidedBrowseInfo = fixedGuidedBrowseInfo;
		}

		/// <summary>
		/// Gets the fixed guided browse info.
		/// </summary>
		protected FixedGuidedBrowseInformation FixedGuidedBrowseInfo
		{
			// Read-only for subclasses; only the constructor sets the backing field.
			get
			{
				return this._fixedGuidedBrowseInfo;
			}
		}

		/// <summary>
		/// Gets a value indicating whether is empty.
		/// </summary>
		public virtual bool IsEmpty
		{
			// Returns false unless a subclass overrides it, so a display counts as non-empty by
			// default.
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Verifies if Products are available for the list of search options.. Overrides to dynamic and static
		/// </summary>
		/// <param name="searchOptionIds">
		/// The search Option Ids.
		/// </param>
		/// <returns>
		/// The products exist.
		/// </returns>
		public abstract bool ProductsExist(List<int> searchOptionIds);

		/// <summary>
		/// The products exist for primary level search option.
		/// </summary>
		/// <param name="searchOptionId">
		/// The search option id.
		/// </param>
		/// <returns>True if exist
		/// </returns>
		public abstract bool ProductsExistForPrimaryLevelSearchOption(int searchOptionId);

		/// <summary>
		/// Products for multiple options in a level exist or not
		/// </summary>
		/// <param name="searchOptionIdList">
		/// The search Option Ids.
		/// </param>
		/// <returns>
		/// true if exist for OR settting and false otherwise
		/// </returns>
		public abstract bool ProductsExistForPrimaryLevelSearchOptions(List<int> searchOptionIdList);
	}
}
