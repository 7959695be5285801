/*
 * Sends each setting operation to a provider picked per path by a lookup delegate, and passes a
 * second delegate's rewrite of the path to that provider as its key. The Uri overloads use the
 * Uri's string form, so both overload families route the same way. The lookup always sees the
 * original path and only the forwarded key is rewritten, so the routing rules and the target's key
 * names can differ. Get, Save and Delete throw GoFigureProviderNotFoundException when the lookup
 * returns null, while Has reports false through its callback instead.
 */
using System;
using System.Globalization;

namespace GoFig
{
	public class GoFigureLookupByPathProvider : GoFigureProviderBase
	{
		/// <summary>
		/// Called again on every operation, with no caching of its answer; returning null means no
		/// provider handles the path.
		/// </summary>
		private readonly Func<string, GoFigureProviderBase> _settingPathToProviderLookupMethod;
		/// <summary>
		/// Maps the routing path to the key that the chosen provider receives.
		/// </summary>
		private readonly Func<string, string> _settingPathLookupModifierMethod;

		public GoFigureLookupByPathProvider(Func<string, GoFigureProviderBase> settingPathToProviderLookupMethod, Func<string, string> settingPathLookupModifierMethod)
		{
			_settingPathToProviderLookupMethod = settingPathToProviderLookupMethod;
			_settingPathLookupModifierMethod = settingPathLookupModifierMethod;
		}

		/// <summary>
		/// Uses an identity modifier, so a path such as "app/timeout" reaches the chosen provider
		/// unchanged as "app/timeout".
		/// </summary>
		public GoFigureLookupByPathProvider(Func<string, GoFigureProviderBase> settingPathToProviderLookupMethod)
			: this(settingPathToProviderLookupMethod, settingPath => settingPath)
		{
		}

		protected override void GetSetting<TValue>(Uri settingPath, TValue defaultValue, Action<TValue> callback)
		{
			Check.Args.IsNotNull("settingPath", settingPath);
			Check.Args.IsNotNull("callback", callback);

			// The lookup runs on the full, unmodified path: for example, a lookup that picks one
			// provider for paths starting "db/", paired with a modifier that strips that prefix,
			// sends "db/port" to that provider as "port".
			GoFigureProviderBase provider = GetProviderForSetting(settingPath.ToString());

			// A missing provider is an error for reads, so the default value is not handed back in
			// its place and the callback is never invoked.
			if (provider == null)
				throw new GoFigureProviderNotFoundException(string.Format(CultureInfo.InvariantCulture, "Provider not found for setting \"{0}\"", settingPath));

			string key = GetModifiedKeyForSetting(settingPath.ToString());

			provider.Get(key, defaultValue, callback);
		}

		protected override void SaveSetting<TValue>(Uri settingPath, TValue settingValue, Action<bool> callback)
		{
			Check.Args.IsNotNull("settingPath", settingPath);
			Check.Args.IsNotNull("callback", callback);

			GoFigureProviderBase provider = GetProviderForSetting(settingPath.ToString());

			// A save to an unrouted path also throws rather than calling back with false.
			if (provider == null)
				throw new GoFigureProviderNotFoundException(string.Format(CultureInfo.InvariantCulture, "Provider not found for setting \"{0}\"", settingPath));

			string key = GetModifiedKeyForSetting(settingPath.ToString());

			provider.Save(key, settingValue, callback);
		}

		protected override void DeleteSetting(Uri settingPath, Action<bool> callback)
		{
			Check.Args.IsNotNull("settingPath", settingPath);
			Check.Args.IsNotNull("callback", callback);

			GoFigureProviderBase provider = GetProviderForSetting(settingPath.ToString());

			if (provider == null)
				throw new GoFigureProviderNotFoundException(string.Format(CultureInfo.InvariantCulture, "Provider not found for setting \"{0}\"", settingPath));

			string key = GetModifiedKeyForSetting(settingPath.ToString());

			provider.Delete(key, callback);
		}

		protected override void HasSetting(Uri settingPath, Action<bool> callback)
		{
			Check.Args.IsNotNull("settingPath", settingPath);
			Check.Args.IsNotNull("callback", callback);

			GoFigureProviderBase provider = GetProviderForSetting(settingPath.ToString());

			// Unlike the other operations, an unrouted path counts as an absent setting rather
			// than as an error.
			if (provider == null)
				callback(false);
			else
			{
				string key = GetModifiedKeyForSetting(settingPath.ToString());

				provider.Has(key, callback);
			}
		}

		protected override void GetSetting<TValue>(string settingPath, TValue defaultValue, Action<TValue> callback)
		{
			Check.Args.IsNotNull("settingPath", settingPath);
			Check.Args.IsNotNull("callback", callback);

			GoFigureProviderBase provider = GetProviderForSetting(settingPath);

			if (provider == null)
				throw new GoFigureProviderNotFoundException(string.Format(CultureInfo.InvariantCulture, "Provider not found for setting \"{0}\"", settingPath));

			string key = GetModifiedKeyForSetting(settingPath);

			provider.Get(key, defaultValue, callback);
		}

		protected override void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
		{
			Check.Args.IsNotNull("settingPath", settingPath);
			Check.Args.IsNotNull("callback", callback);

			GoFigureProviderBase provider = GetProviderForSetting(settingPath);

			if (provider == null)
				throw new GoFigureProviderNotFoundException(string.Format(CultureInfo.InvariantCulture, "Provider not found for setting \"{0}\"", settingPath));

			string key = GetModifiedKeyForSetting(settingPath);

			provider.Save(key, settingValue, callback);
		}

		protected override void DeleteSetting(string settingPath, Action<bool> callback)
		{
			Check.Args.IsNotNull("settingPath", settingPath);
			Check.Args.IsNotNull("callback", callback);

			GoFigureProviderBase provider = GetProviderForSetting(settingPath);

			// A delete of an unrouted path fails with an exception instead of reporting false
			// through the callback.
			if (provider == null)
				throw new GoFigureProviderNotFoundException(string.Format(CultureInfo.InvariantCulture, "Provider not found for setting \"{0}\"", settingPath));

			string key = GetModifiedKeyForSetting(settingPath);

			provider.Delete(key, callback);
		}

		protected override void HasSetting(string settingPath, Action<bool> callback)
		{
			Check.Args.IsNotNull("settingPath", settingPath);
			Check.Args.IsNotNull("callback", callback);

			GoFigureProviderBase provider = GetProviderForSetting(settingPath);

			if (provider == null)
				callback(false);
			else
			{
				string key = GetModifiedKeyForSetting(settingPath);

				provider.Has(key, callback);
			}
		}

		/// <summary>
		/// Thin wrappers around the two delegates, so any exception a delegate throws reaches the
		/// calling operation unchanged.
		/// </summary>
		private GoFigureProviderBase GetProviderForSetting(string settingPath)
		{
			GoFigureProviderBase provider = _settingPathToProviderLookupMethod.Invoke(settingPath);

			return provider;
		}

		private string GetModifiedKeyForSetting(string settingPath)
		{
			string modifiedKey = _settingPathLookupModifierMethod.Invoke(settingPath);

			return modifiedKey;
		}
	}
}
