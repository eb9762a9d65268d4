using System.Web;

namespace VerticalPlatform.Core.Helpers
{
	public static class IPAddressHelper
	{
		public static string GetRequestIP(HttpRequest request)
		{
			return request.UserHostAddress;
		}

		/// <summary>An IPv4 address as a number (a.b.c.d = a*2^24 + b*2^16 + c*2^8 + d); 0 for anything else.</summary>
		public static long IPAddressToNumber(string ip)
		{
			System.Net.IPAddress address;
			if (!System.Net.IPAddress.TryParse(ip, out address) || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
			{
				return 0;
			}

			byte[] b = address.GetAddressBytes();
			return ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
		}
	}
}
