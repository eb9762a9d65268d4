using System.Text.RegularExpressions;

namespace VerticalPlatform.ElasticSearch.NEST.Helpers
{
	public static class SearchHelper
	{
		private static readonly Regex SpecialCharacters = new Regex(@"[+\-=&|><!(){}\[\]^""~*?:\\/]");

		/// <summary>The text without the characters that the search server's query syntax reserves.</summary>
		public static string RemoveSpecialCharacters(string text)
		{
			return string.IsNullOrEmpty(text) ? text : SpecialCharacters.Replace(text, string.Empty);
		}
	}
}
