/*
 * Read-only provider over the application's connectionStrings, looking entries up by name. Under
 * the default lookup provider, the "connectionStrings:" prefix has already been stripped. Save and
 * Delete throw NotSupportedException instead of calling back.
 */
using System;
using System.Configuration;

namespace GoFig
{
    public class GoFigureLocalConnectionStringsProvider : GoFigureProviderBase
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

                           // Looks the entry up a second time to take its ConnectionString. Only a
                           // string or object TValue survives the cast; any other type throws
                           // InvalidCastException.
                           var settingValue = (TValue)(object)ConfigurationManager.ConnectionStrings[settingPath].ConnectionString;
                           callback(settingValue);
                       });
        }

        protected override void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
        {
            throw new NotSupportedException("Local configuration <connectionStrings/> does not support run-time updates.");
        }

        protected override void DeleteSetting(string settingPath, Action<bool> callback)
        {
            throw new NotSupportedException("Local configuration <connectionStrings/> does not support run-time updates.");
        }

        protected override void HasSetting(string settingPath, Action<bool> callback)
        {
            // The collection's string indexer returns null for an unknown name, which becomes
            // false here.
            var hasSetting = ConfigurationManager.ConnectionStrings[settingPath] != null;
            callback(hasSetting);
        }

        #endregion
    }
}
