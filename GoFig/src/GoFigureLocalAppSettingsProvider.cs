/*
 * Read-only provider over the application's appSettings, keyed by the name as written in the file.
 * Under the default lookup provider, the "appSettings:" prefix has already been stripped. Save and
 * Delete throw NotSupportedException instead of calling back.
 */
using System;
using System.Configuration;
using System.Linq;

namespace GoFig
{
    public class GoFigureLocalAppSettingsProvider : GoFigureProviderBase
    {
        #region Protected: Methods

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

                               // The stored value is a string, so any TValue other than string or
                               // object throws InvalidCastException; for example, Get<int> of "30"
                               // fails rather than parsing.
                               var settingValue = (TValue)(object)ConfigurationManager.AppSettings[settingPath];
                               callback(settingValue);
                           });
        }

        protected override void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
        {
            throw new NotSupportedException("Local configuration <appSettings/> does not support run-time updates.");
        }

        protected override void DeleteSetting(string settingPath, Action<bool> callback)
        {
            throw new NotSupportedException("Local configuration <appSettings/> does not support run-time updates.");
        }

        protected override void HasSetting(string settingPath, Action<bool> callback)
        {
            // Matches with LINQ's default comparer over AllKeys, so the key must match exactly,
            // including case.
            var hasSetting = ConfigurationManager.AppSettings.AllKeys.Contains(settingPath);
            callback(hasSetting);
        }

        #endregion
    }
}
