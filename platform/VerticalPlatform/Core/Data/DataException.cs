using System;

namespace VerticalPlatform.Core.Data
{
	/// <summary>A failure of the data layer.</summary>
	public class DataException : Exception
	{
		public DataException(string message) : base(message)
		{
		}
	}
}
