/*
 * In-memory provider backed by a concurrent dictionary keyed by the exact setting path. Get, Save
 * and Delete each route through HasSetting, which answers synchronously, so every callback runs
 * before the calling method returns. The default lookup provider uses one of these for paths that
 * match no prefix.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GoFig
{
    public class GoFigureDictionaryProvider : GoFigureProviderBase
    {
        #region Read-only: Fields

        /// <summary>
        /// Always a ConcurrentDictionary, so concurrent reads and writes from several threads do
        /// not corrupt it.
        /// </summary>
        private readonly IDictionary<string, object> _settings;

        #endregion

        #region Public: Constructors

        public GoFigureDictionaryProvider()
        {
            _settings = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// Copies the given entries into a new dictionary; a null argument makes the
        /// ConcurrentDictionary constructor throw ArgumentNullException.
        /// </summary>
        public GoFigureDictionaryProvider(IDictionary<string, object> initialSettings)
        {
            _settings = new ConcurrentDictionary<string, object>(initialSettings);
        }

        #endregion

        #region Protected: Methods

        protected override void GetSetting<TValue>(string settingPath, TValue defaultValue, Action<TValue> callback)
        {
            Check.Args.IsNotNullOrEmpty("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            HasSetting(settingPath,
                       exists =>
                       {
                           // The stored object is cast to TValue, so reading a value saved as a
                           // different type throws InvalidCastException; for example, an int saved
                           // and then read as long cannot be unboxed.
                           var settingValue = (exists) ? (TValue)_settings[settingPath] : defaultValue;
                           callback(settingValue);
                       });
        }

        /// <summary>
        /// Reports true after every write, whether the key was new or replaced.
        /// </summary>
        protected override void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
        {
            Check.Args.IsNotNullOrEmpty("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            HasSetting(settingPath,
                       exists =>
                       {
                           // The indexer adds or updates in one step, so a concurrent add of
                           // the same key cannot make the write throw.
                           _settings[settingPath] = settingValue;

                           callback(true);
                       });
        }

        protected override void DeleteSetting(string settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNullOrEmpty("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            HasSetting(settingPath,
                       exists =>
                       {
                           // The callback reports true whether or not anything was removed, so
                           // deleting a missing key also succeeds.
                           if (exists)
                               _settings.Remove(settingPath);

                           callback(true);
                       });
        }

        /// <summary>
        /// Keys compare with the default ordinal comparer, so "Timeout" and "timeout" are separate
        /// settings.
        /// </summary>
        protected override void HasSetting(string settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNullOrEmpty("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            var hasKey = _settings.ContainsKey(settingPath);
            callback(hasKey);
        }

        #endregion
    }
}
