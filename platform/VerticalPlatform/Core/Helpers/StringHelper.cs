using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VerticalPlatform.Core.Helpers
{
	public static class StringHelper
	{
		public static string RemoveEndingComma(string text)
		{
			return string.IsNullOrEmpty(text) ? text : text.TrimEnd(',');
		}

		/// <summary>Turns text into a URL/anchor-safe slug: each run of other characters becomes "-".</summary>
		/// <summary>The text without the character at its end, when it ends with it.</summary>
		public static string RemoveEndingCharacter(string text, char character)
		{
			return text != null && text.EndsWith(character.ToString(), StringComparison.Ordinal) ? text.Substring(0, text.Length - 1) : text;
		}

		public static string FormatUrl(string text)
		{
			return string.IsNullOrEmpty(text) ? string.Empty : Regex.Replace(text.Trim(), "[^a-zA-Z0-9]+", "-");
		}

		/// <summary>The text as one camel-case word ("White papers" gives "whitePapers").</summary>
		public static string GetCamelCaseText(string text)
		{
			string[] words = Regex.Split(text ?? string.Empty, "[^a-zA-Z0-9]+").Where(w => w.Length > 0).ToArray();
			return string.Concat(words.Select((w, i) => i == 0 ? w.ToLowerInvariant() : char.ToUpperInvariant(w[0]) + w.Substring(1).ToLowerInvariant()));
		}

		/// <summary>The text with its HTML tags removed.</summary>
		public static string RemoveHtmlTags(string text)
		{
			return string.IsNullOrEmpty(text) ? text : Regex.Replace(text, @"<[^>]*>", string.Empty);
		}

		/// <summary>The text cut to at most maxLength characters.</summary>
		public static string Truncate(string text, int maxLength)
		{
			return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
		}

		/// <summary>The SHA-1 hash of the text's UTF-8 bytes, as lowercase hex.</summary>
		public static string GetSha1Hash(string text)
		{
			using (var sha1 = System.Security.Cryptography.SHA1.Create())
			{
				return string.Concat(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty)).Select(b => b.ToString("x2")));
			}
		}

		/// <summary>The whole numbers of a comma separated list ("1, 2,x,3" gives 1, 2, 3); an empty list gives none.</summary>
		public static List<int> GetIntegerListFromCommaSeparatedList(string list)
		{
			var numbers = new List<int>();
			foreach (string item in (list ?? string.Empty).Split(','))
			{
				int number;
				if (int.TryParse(item.Trim(), out number))
				{
					numbers.Add(number);
				}
			}

			return numbers;
		}

		/// <summary>The items joined with commas ("1,2,3").</summary>
		public static string GetCommaSeparatedString<T>(this IEnumerable<T> items)
		{
			return string.Join(",", items);
		}

		/// <summary>The selected value of each item joined with commas.</summary>
		public static string GetCommaSeparatedString<T>(this IEnumerable<T> items, Func<T, object> selector)
		{
			return string.Join(",", items.Select(selector));
		}

		/// <summary>The items' selected values joined with the separator.</summary>
		public static string GetSeparatedString<T>(this IEnumerable<T> items, Func<T, object> selector, string separator)
		{
			return string.Join(separator, items.Select(selector));
		}

		/// <summary>The items joined with ", ".</summary>
		public static string GetSpacedCommaSeparatedString<T>(this IEnumerable<T> items)
		{
			return string.Join(", ", items);
		}

		/// <summary>Text for a parameterised URL segment: each run of characters other than letters and digits becomes "-", lower case.</summary>
		public static string FormatParameterizedUrlNames(string text)
		{
			return FormatUrl(text).Trim('-').ToLowerInvariant();
		}

		/// <summary>The text with whitespace and the given characters trimmed from both ends.</summary>
		public static string RemoveLeadingAndTrailingWhitespaces(string text, params char[] characters)
		{
			return (text ?? string.Empty).Trim(characters.Concat(new[] { ' ', '\t', '\r', '\n' }).ToArray());
		}
	}
}
