using System;
using System.Web;
using System.Web.Caching;

namespace MelraDex.Web.Caching
{
	/// <summary>The output cache's store (web.config's caching/outputCache default provider), in the application's cache.
	/// Mono's built-in store is not in the configured provider list, so HttpResponse.RemoveOutputCacheItem finds no
	/// provider to remove from; a configured one is found by both.</summary>
	public class MemoryOutputCacheProvider : OutputCacheProvider
	{
		private const string Prefix = "OutputCache:";

		public override object Get(string key)
		{
			return HttpRuntime.Cache.Get(Prefix + key);
		}

		public override object Add(string key, object entry, DateTime utcExpiry)
		{
			return HttpRuntime.Cache.Add(Prefix + key, entry, null, utcExpiry, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null) ?? entry;
		}

		public override void Set(string key, object entry, DateTime utcExpiry)
		{
			HttpRuntime.Cache.Insert(Prefix + key, entry, null, utcExpiry, Cache.NoSlidingExpiration);
		}

		public override void Remove(string key)
		{
			HttpRuntime.Cache.Remove(Prefix + key);
		}
	}
}
