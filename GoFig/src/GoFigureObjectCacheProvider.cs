/*
 * Puts a read-through cache in front of another provider: a read is answered from an ObjectCache
 * when the key is present, otherwise from the source, and a value the source holds is then cached
 * with a per-key policy from a strategy delegate. Saves and deletes first drop the cache entry and
 * then go to the source, and a successful save fills the cache again. The Uri overloads forward to
 * the string ones, so both use the same cache keys.
 */
using System;
using System.Runtime.Caching;

namespace GoFig
{
	public class GoFigureObjectCacheProvider : GoFigureProviderBase
	{
		private readonly GoFigureProviderBase _sourceProvider;
		private readonly ObjectCache _cache;
		private readonly Func<string, CacheItemPolicy> _settingKeyToCachePolicyStrategy;

		public GoFigureObjectCacheProvider(GoFigureProviderBase sourceProvider, ObjectCache cache, Func<string, CacheItemPolicy> settingKeyToCachePolicyStrategy)
		{
			Check.Args.IsNotNull("sourceProvider", sourceProvider);
			Check.Args.IsNotNull("cache", cache);
			Check.Args.IsNotNull("settingKeyToCachePolicyStrategy", settingKeyToCachePolicyStrategy);

			_sourceProvider = sourceProvider;
			_cache = cache;
			_settingKeyToCachePolicyStrategy = settingKeyToCachePolicyStrategy;
		}

		protected override void GetSetting<TValue>(Uri settingPath, TValue defaultValue, Action<TValue> callback)
		{
			GetSetting(settingPath.ToString(), defaultValue, callback);
		}

		protected override void SaveSetting<TValue>(Uri settingPath, TValue settingValue, Action<bool> callback)
		{
			SaveSetting(settingPath.ToString(), settingValue, callback);
		}

		protected override void DeleteSetting(Uri settingPath, Action<bool> callback)
		{
			DeleteSetting(settingPath.ToString(), callback);
		}

		protected override void HasSetting(Uri settingPath, Action<bool> callback)
		{
			HasSetting(settingPath.ToString(), callback);
		}

		protected override void GetSetting<TValue>(string settingPath, TValue defaultValue, Action<TValue> callback)
		{
			if (_cache.Contains(settingPath))
			{
				// The cached object is cast to the requested type, so reading a key with a TValue
				// other than the type it was cached as throws InvalidCastException.
				TValue cachedValue = (TValue)_cache[settingPath];

				callback(cachedValue);
			}
			else
				// Only a value the source holds is cached; a default leaves the cache as it is.
				_sourceProvider.Has(settingPath, exists =>
				{
					if (!exists)
					{
						callback(defaultValue);
						return;
					}

					_sourceProvider.Get(settingPath, defaultValue, value =>
					{
						// The policy is built fresh for each insertion, so each key can have its
						// own expiry.
						_cache.Add(settingPath, value, _settingKeyToCachePolicyStrategy.Invoke(settingPath));
						callback(value);
					});
				});
		}

		protected override void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
		{
			// Only the cache entry is cleared first, because ObjectCache.Add leaves an existing
			// key unchanged; the source keeps its old value until its own save replaces it.
			_cache.Remove(settingPath);

			// The cache takes the new value only once the source has saved it.
			_sourceProvider.Save(settingPath, settingValue, saved =>
			{
				// After a failed save the key stays out of the cache, so the next Get goes to the
				// source.
				if (saved)
				{
					CacheItemPolicy policy = _settingKeyToCachePolicyStrategy.Invoke(settingPath);

					_cache.Add(settingPath, settingValue, policy);
				}

				callback(saved);
			});
		}

		protected override void DeleteSetting(string settingPath, Action<bool> callback)
		{
			if (_cache.Contains(settingPath))
				_cache.Remove(settingPath);

			_sourceProvider.Delete(settingPath, callback);
		}

		protected override void HasSetting(string settingPath, Action<bool> callback)
		{
			// A cached key counts as present without asking the source.
			if (_cache.Contains(settingPath))
				callback(true);
			else
				_sourceProvider.Has(settingPath, callback);
		}
	}
}
