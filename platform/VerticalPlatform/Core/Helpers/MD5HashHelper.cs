using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VerticalPlatform.Core.Helpers
{
	public static class MD5HashHelper
	{
		/// <summary>Whether hash is the MD5 hash (hex, any case) of the text's UTF-8 bytes.</summary>
		public static bool CompareHash(string hash, string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				string expected = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)).Select(b => b.ToString("x2")));
				return string.Equals(hash, expected, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
