/*
 * Groups two lists of progressive filter entries, search options and vendors.
 */
using System.Collections.Generic;
using VerticalPlatform.Core.Constants;
using VerticalPlatform.Core.Services;

namespace ObmeMex.WebServices
{
	public class ProgressiveFilterResult
	{
		/// <summary>
		/// Both lists are created with the object, so the getters never return null and callers
		/// fill them in place.
		/// </summary>
		private List<ProgressiveFilterInfo> _searchOptions = new List<ProgressiveFilterInfo>();

		private List<ProgressiveFilterInfo> _vendors = new List<ProgressiveFilterInfo>();

		public List<ProgressiveFilterInfo> SearchOptions
		{
			get { return _searchOptions; }
		}

		public List<ProgressiveFilterInfo> Vendors
		{
			get { return _vendors; }
		}
		
	}
}
