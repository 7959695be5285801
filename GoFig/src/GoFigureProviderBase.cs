/*
 * Abstract provider with four operations, each offered in a public and a protected form. Public
 * methods return this for chaining. The Uri forms validate their arguments, trace Get and Save,
 * and call the protected Uri overloads. By default those overloads turn the Uri into a string and
 * call the abstract string overloads that subclasses implement. The public string forms forward
 * without checks, and results travel only through callbacks.
 */
using System;

namespace GoFig
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets an instance be used by reference across application
    /// domains.
    /// </summary>
    public abstract class GoFigureProviderBase
        : MarshalByRefObject
    {

        #region Protected: Methods

        protected virtual void GetSetting<TValue>(Uri settingPath, TValue defaultValue, Action<TValue> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            GetSetting(settingPath.ToString(), defaultValue, callback);
        }

        protected abstract void GetSetting<TValue>(string settingPath, TValue defaultValue, Action<TValue> callback);

        protected virtual void SaveSetting<TValue>(Uri settingPath, TValue settingValue, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            SaveSetting(settingPath.ToString(), settingValue, callback);
        }

        protected abstract void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback);

        protected virtual void DeleteSetting(Uri settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            DeleteSetting(settingPath.ToString(), callback);
        }

        protected abstract void DeleteSetting(string settingPath, Action<bool> callback);

        protected virtual void HasSetting(Uri settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            HasSetting(settingPath.ToString(), callback);
        }

        protected abstract void HasSetting(string settingPath, Action<bool> callback);

        #endregion

        #region Public: Methods

        /// <summary>
        /// Traces before the protected call, so the entry is written even when the provider then
        /// throws.
        /// </summary>
        public GoFigureProviderBase Get<TValue>(Uri settingPath, TValue defaultValue, Action<TValue> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            System.Diagnostics.Trace.TraceInformation("GoFigure: Get setting for \"{0}\".", settingPath);

            GetSetting(settingPath, defaultValue, callback);

            return this;
        }

        public GoFigureProviderBase Save<TValue>(Uri settingPath, TValue settingValue, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            System.Diagnostics.Trace.TraceInformation("GoFigure: Save setting for \"{0}\".", settingPath);

            SaveSetting(settingPath, settingValue, callback);

            return this;
        }

        /// <summary>
        /// Unlike Get and Save, Delete and Has write no trace entry.
        /// </summary>
        public GoFigureProviderBase Delete(Uri settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            DeleteSetting(settingPath, callback);

            return this;
        }

        public GoFigureProviderBase Has(Uri settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            HasSetting(settingPath, callback);

            return this;
        }

        /// <summary>
        /// Performs no argument checks. The dictionary provider rejects null or empty paths, while
        /// the local configuration providers pass them straight to ConfigurationManager.
        /// </summary>
        public GoFigureProviderBase Get<TValue>(string settingPath, TValue defaultValue, Action<TValue> callback)
        {
            GetSetting(settingPath, defaultValue, callback);

            return this;
        }

        public GoFigureProviderBase Save<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
        {
            SaveSetting(settingPath, settingValue, callback);

            return this;
        }

        public GoFigureProviderBase Delete(string settingPath, Action<bool> callback)
        {
            DeleteSetting(settingPath, callback);

            return this;
        }

        /// <summary>
        /// Returns this only after HasSetting returns, so a synchronous provider has already run
        /// the callback by then.
        /// </summary>
        public GoFigureProviderBase Has(string settingPath, Action<bool> callback)
        {
            HasSetting(settingPath, callback);

            return this;
        }

        #endregion

    }
}
