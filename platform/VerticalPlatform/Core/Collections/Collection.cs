using System.Collections.Generic;

namespace VerticalPlatform.Core.Collections
{
	/// <summary>
	/// Base of the platform's typed collections.
	/// </summary>
	public class Collection<T> : List<T>
	{
		public Collection()
		{
		}

		public Collection(IEnumerable<T> items) : base(items)
		{
		}

		/// <summary>The items as a System.Collections.ObjectModel.Collection (a view of this list).</summary>
		public static implicit operator System.Collections.ObjectModel.Collection<T>(Collection<T> collection)
		{
			return new System.Collections.ObjectModel.Collection<T>(collection);
		}

		/// <summary>Adds the items; nothing when there are none (null).</summary>
		public new void AddRange(IEnumerable<T> items)
		{
			if (items != null)
			{
				base.AddRange(items);
			}
		}

		/// <summary>The items themselves (as System.Collections.ObjectModel.Collection names them for subclasses).</summary>
		protected IList<T> Items
		{
			get { return this; }
		}
	}
}
