/*
 * Adapts a .NET ApplicationSettingsBase to the provider's callback-style get, save, delete and
 * exists operations. GetSetting and SaveSetting both start with HasSetting, which counts a null
 * value or an unknown property name as missing. Deleting saves null, so a deleted name stays
 * defined and can be saved again later. Every callback runs synchronously, before the calling
 * method returns.
 */
using System;
using System.Configuration;
using System.Globalization;

namespace GoFig
{
    /// <summary>
    /// Wraps an ApplicationSettingsBase; paths are its property names.
    /// </summary>
    public class GoFigureLocalApplicationAndUserSettingsProvider
        : GoFigureProviderBase
    {
        #region Read-only: Fields

        /// <summary>
        /// The wrapped settings object; reads, writes and Save all go through it, so other code
        /// holding the same instance sees the changes.
        /// </summary>
        private readonly ApplicationSettingsBase _applicationSettings;

        #endregion

        #region Public: Constructors

        public GoFigureLocalApplicationAndUserSettingsProvider(ApplicationSettingsBase applicationSettings)
        {
            // Null is rejected once here, so later methods use the field without checking it.
            Check.Args.IsNotNull("applicationSettings", applicationSettings);

            _applicationSettings = applicationSettings;
        }

        #endregion

        #region Protected: Methods

        /// <summary>
        /// A missing or null value yields defaultValue; after DeleteSetting stores null, HasSetting
        /// reports false and the caller gets defaultValue.
        /// </summary>
        protected override void GetSetting<TValue>(string settingPath, TValue defaultValue, Action<TValue> callback)
        {
            HasSetting(settingPath,
                       exists =>
                       {
                           if (!exists)
                           {
                               callback(defaultValue);
                               return;
                           }

                           // No conversion happens here: TValue must match the stored value's
                           // runtime type, or the cast throws InvalidCastException.
                           var settingValue = (TValue)_applicationSettings[settingPath];
                           callback(settingValue);
                       });
        }

        protected override void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
        {
            HasSetting(settingPath,
                       exists =>
                       {
                           // A deleted setting holds null, so a defined property counts as
                           // existing here even when HasSetting reports false.
                           if (exists || _applicationSettings.Properties[settingPath] != null)
                           {
                               // Application-scoped values cannot be saved by
                               // LocalFileSettingsProvider, so updating one throws up front.
                               var hasOnlyLocalFileSettingsProvider = _applicationSettings.Providers.Count == 1
                                                                      && _applicationSettings.Providers[
                                                                             "LocalFileSettingsProvider"] != null;

                               // The Properties lookup cannot be null here, because either the
                               // indexer read succeeded in HasSetting or the null check above
                               // passed.
                               var isApplicationScoped = _applicationSettings.Properties[settingPath].Attributes
                                                                             .ContainsKey(
                                                                                 typeof(ApplicationScopedSettingAttribute));

                               // It throws only when both conditions hold; with another provider,
                               // or for a user-scoped property, the write goes ahead.
                               var updatingApplicationScoped = hasOnlyLocalFileSettingsProvider && isApplicationScoped;

                               if (updatingApplicationScoped)
                                   throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
                                       "\"{0}\" is an application-scoped setting and application-scoped settings do not support updates when the only .NET settings provider is \"LocalFileSettingsProvider\".",
                                       settingPath));

                               // Only existing settings are written; a missing name is skipped yet
                               // the callback still reports true.
                               _applicationSettings[settingPath] = settingValue;
                               // Save persists every changed property of the settings object, not
                               // only this one.
                               _applicationSettings.Save();
                           }

                           callback(true);
                       });
        }

        protected override void DeleteSetting(string settingPath, Action<bool> callback)
        {
            // Deleting stores null, leaving the property defined.
            SaveSetting<object>(settingPath, null, callback);
        }

        protected override void HasSetting(string settingPath, Action<bool> callback)
        {
            // Starts false, so a lookup that throws leaves the setting reported as missing.
            var hasSetting = false;

            try
            {
                // An unknown property name throws from the indexer; that is reported as not
                // existing.
                hasSetting = _applicationSettings[settingPath] != null;
            }
            catch
            {
            }

            callback(hasSetting);
        }

        #endregion
    }
}
