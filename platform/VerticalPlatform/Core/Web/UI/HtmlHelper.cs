using System.Text.RegularExpressions;
using System.Web;

namespace VerticalPlatform.Core.Web.UI
{
	public static class HtmlHelper
	{
		/// <summary>The text of an HTML fragment: tags removed, entities decoded.</summary>
		public static string GetPureText(this string html)
		{
			return HttpUtility.HtmlDecode(Regex.Replace(html ?? string.Empty, @"<[^>]*>", string.Empty));
		}

		/// <summary>The HTML fragment's text cut to at most maxLength characters (tags dropped), then the suffix; the fragment itself when it is short enough.</summary>
		public static string TruncateHtml(this string html, int maxLength, string suffix)
		{
			string text = GetPureText(html);
			return text.Length <= maxLength ? html : text.Substring(0, maxLength) + suffix;
		}

		/// <summary>The text of an HTML document: head, scripts and styles dropped, breaks and block ends as new lines, tags removed, entities decoded.</summary>
		public static string ConvertHtmlToPlaintext(string html)
		{
			string text = Regex.Replace(html ?? string.Empty, @"<(head|script|style)\b.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h[1-6])\s*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]*>", string.Empty);
			text = Regex.Replace(text, @"[ \t\r]+", " ");
			text = Regex.Replace(text, @" *\n[ \n]*", "\n");
			return HttpUtility.HtmlDecode(text).Trim();
		}

		public static string TruncateHtml(string html, int maxLength)
		{
			return TruncateHtml(html, maxLength, string.Empty);
		}

	}
}
