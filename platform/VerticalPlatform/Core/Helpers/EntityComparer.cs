using System.Collections.Generic;

namespace VerticalPlatform.Core.Helpers
{
	/// <summary>Compares entities by their Id property.</summary>
	public class EntityComparer<T> : IEqualityComparer<T>
	{
		private static readonly System.Reflection.PropertyInfo IdProperty = typeof(T).GetProperty("Id");

		public bool Equals(T x, T y)
		{
			return ReferenceEquals(x, y) || (x != null && y != null && Equals(IdProperty.GetValue(x), IdProperty.GetValue(y)));
		}

		public int GetHashCode(T obj)
		{
			return obj == null ? 0 : IdProperty.GetValue(obj).GetHashCode();
		}
	}
}
