using System;
using System.Globalization;
using System.Runtime.Caching;

namespace GoFig
{
	/// <summary>
	/// Read-through cache over a source provider; writes and deletes go to both the cache and the
	/// source.
	/// </summary>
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

		/// <summary>
		/// Uri requests become string keys, so a Uri and its string form share one cache entry.
		/// </summary>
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
				// The cast throws if the cached entry holds a different type than TValue.
				TValue cachedValue = (TValue)_cache[settingPath];

				callback(cachedValue);
			}
			else
				_sourceProvider.Get(settingPath, defaultValue, callback);
		}

		protected override void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
		{
			// Deleting first clears any old entry, because ObjectCache.Add leaves an existing key
			// unchanged.
			Delete(settingPath, deleted =>
						 {
							 // A failed delete throws inside the callback, so the cache and source
							 // are left untouched.
							 if (!deleted)
								 throw new Exception(string.Format(CultureInfo.InvariantCulture, "Error while setting the configuration setting \"{0}\". Could not delete the existing setting prior to adding the new or updated value.", settingPath));

							 CacheItemPolicy policy = _settingKeyToCachePolicyStrategy.Invoke(settingPath);

							 // The cache is updated before the source save, so the cache holds the
							 // new value even if that save fails.
							 _cache.Add(settingPath, settingValue, policy);

							 _sourceProvider.Save(settingPath, settingValue, callback);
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
