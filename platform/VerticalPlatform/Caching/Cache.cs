using System;
using System.Collections.Concurrent;

namespace VerticalPlatform.Caching
{
	/// <summary>The process's cache of values read from the database, by key; the admin site removes a key when it
	/// changes the rows behind it (CacheService).</summary>
	public class Cache
	{
		public static readonly Cache Instance = new Cache();

		private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The value under key; when there is none, the loaded value, kept unless it is null.</summary>
		public T Get<T>(string key, Func<T> load) where T : class
		{
			object value;
			if (_items.TryGetValue(key, out value))
			{
				return (T)value;
			}

			T loaded = load();
			if (loaded != null)
			{
				_items[key] = loaded;
			}

			return loaded;
		}

		public void RemoveItem(string key)
		{
			object value;
			_items.TryRemove(key, out value);
		}

		public void Clear()
		{
			_items.Clear();
		}
	}
}
