using System.Collections.Generic;

namespace VerticalPlatform.Core.Data.Dto
{
	/// <summary>A lead form popup's posted page: the values by field id, and whether it is the form's first page.</summary>
	public class LeadFormPopupRequest
	{
		public Dictionary<string, string> FeildList { get; set; }
		public bool FirstPage { get; set; }
	}
}
