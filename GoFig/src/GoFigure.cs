/*
 * Static entry point to the current provider. The LocateUsing methods replace the lazy factory
 * behind Provider, and every other method forwards to that provider. Callback overloads pass the
 * caller's callback straight through and return the provider for chaining. Blocking overloads hand
 * the provider a callback that stores the result and signals an AutoResetEvent, wait up to a
 * timeout, and return whatever was stored by then. A blocking call that times out returns the
 * default value or false rather than throwing, and the Uri and string overloads mirror each other.
 */
using System;
using System.Threading;

namespace GoFig
{
    public static partial class GoFigure
    {
        #region Public static: Configuring GoFigure for use

        /// <summary>
        /// Only the main section name can be chosen here; the lookup section name keeps its
        /// default. Nothing is read until Provider is next accessed.
        /// </summary>
        public static void LocateUsingLocalConfiguration(string sectionName = "gofigure")
        {
            LocateUsing(() => LoadDefaultProvider(sectionName));
        }

        /// <summary>
        /// Stores the Lazy as given, so one that was already evaluated keeps the provider it built.
        /// </summary>
        public static void LocateUsing(Lazy<GoFigureProviderBase> providerFactory)
        {
            _providerFactory = providerFactory;
        }

        /// <summary>
        /// Wraps the factory in a new Lazy, so it runs once, on the next Provider access.
        /// </summary>
        public static void LocateUsing(Func<GoFigureProviderBase> providerFactory)
        {
            _providerFactory = new Lazy<GoFigureProviderBase>(providerFactory);
        }

        /// <summary>
        /// The lambda captures this instance, so every later call uses the same object.
        /// </summary>
        public static void LocateUsing(GoFigureProviderBase provider)
        {
            lock (ProviderLock)
                _providerFactory = new Lazy<GoFigureProviderBase>(() => provider);
        }

        #endregion

        #region Public static: [Re-]Locating GoFigure-supported settings using a URI-like "setting path"

        /// <summary>
        /// Blocking read. A provider that calls back inside Get sets the value before WaitOne is
        /// reached. If the provider answers after the timeout, defaultValue is returned, and the
        /// late callback only overwrites a local that is no longer read.
        /// </summary>
        public static TValue Get<TValue>(Uri settingPath, TValue defaultValue, int millisecondsTimeout = 1000)
        {
            Check.Args.IsNotNull("settingPath", settingPath);

            // Starts unsignalled; the callback's Set releases the single WaitOne below.
            var wait = new AutoResetEvent(false);
            var settingValue = defaultValue;

            Provider.Get(settingPath, defaultValue, value =>
            {
                settingValue = value;
                wait.Set();
            });

            // The bool result of WaitOne is ignored, so a timeout is indistinguishable from a real
            // answer equal to the default. A timeout of -1 waits forever, and any other negative
            // value throws ArgumentOutOfRangeException.
            wait.WaitOne(millisecondsTimeout);

            return settingValue;
        }

        /// <summary>
        /// Non-blocking form: the callback runs whenever the provider invokes it, and the provider
        /// is returned so that calls can be chained.
        /// </summary>
        public static GoFigureProviderBase Get<TValue>(Uri settingPath, TValue defaultValue, Action<TValue> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            return Provider.Get(settingPath, defaultValue, callback);
        }

        /// <summary>
        /// Returns false both when the provider reports failure and when no answer arrives within
        /// the timeout.
        /// </summary>
        public static bool Save<TValue>(Uri settingPath, TValue settingValue, int millisecondsTimeout = 1000)
        {
            Check.Args.IsNotNull("settingPath", settingPath);

            var wait = new AutoResetEvent(false);
            var successful = false;

            Provider.Save(settingPath, settingValue, success =>
            {
                successful = success;
                wait.Set();
            });

            wait.WaitOne(millisecondsTimeout);

            return successful;
        }

        public static GoFigureProviderBase Save<TValue>(Uri settingPath, TValue settingValue, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            return Provider.Save(settingPath, settingValue, callback);
        }

        /// <summary>
        /// Same wait pattern as Save. The local configuration providers throw NotSupportedException
        /// from inside Provider.Delete, so that exception reaches the caller before any wait.
        /// </summary>
        public static bool Delete(Uri settingPath, int millisecondsTimeout = 1000)
        {
            Check.Args.IsNotNull("settingPath", settingPath);

            var wait = new AutoResetEvent(false);
            var successful = false;

            Provider.Delete(settingPath, success =>
            {
                successful = success;
                wait.Set();
            });

            wait.WaitOne(millisecondsTimeout);

            return successful;
        }

        public static GoFigureProviderBase Delete(Uri settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            return Provider.Delete(settingPath, callback);
        }

        /// <summary>
        /// The dictionary and local configuration providers shown here call back inside Has, so for
        /// them WaitOne returns at once.
        /// </summary>
        public static bool Has(Uri settingPath, int millisecondsTimeout = 1000)
        {
            Check.Args.IsNotNull("settingPath", settingPath);

            var wait = new AutoResetEvent(false);
            var exists = false;

            Provider.Has(settingPath, exist =>
            {
                exists = exist;
                wait.Set();
            });

            wait.WaitOne(millisecondsTimeout);

            return exists;
        }

        public static GoFigureProviderBase Has(Uri settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            return Provider.Has(settingPath, callback);
        }

        #endregion

        #region Public static: [Re-]Locating GoFigure-supported settings using a string-based "setting path"

        /// <summary>
        /// String-path counterpart of the Uri form. The path is passed on as written, so a prefix
        /// such as "appSettings:" is resolved by the provider, not here.
        /// </summary>
        public static TValue Get<TValue>(string settingPath, TValue defaultValue, int millisecondsTimeout = 1000)
        {
            // Only null is rejected here; an empty path goes on to the provider, and the
            // dictionary provider throws on it.
            Check.Args.IsNotNull("settingPath", settingPath);

            var wait = new AutoResetEvent(false);
            var settingValue = defaultValue;

            Provider.Get(settingPath, defaultValue, value =>
            {
                settingValue = value;
                wait.Set();
            });

            wait.WaitOne(millisecondsTimeout);

            return settingValue;
        }

        public static GoFigureProviderBase Get<TValue>(string settingPath, TValue defaultValue, Action<TValue> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            return Provider.Get(settingPath, defaultValue, callback);
        }

        public static bool Save<TValue>(string settingPath, TValue settingValue, int millisecondsTimeout = 1000)
        {
            Check.Args.IsNotNull("settingPath", settingPath);

            var wait = new AutoResetEvent(false);
            var successful = false;

            Provider.Save(settingPath, settingValue, success =>
            {
                successful = success;
                wait.Set();
            });

            wait.WaitOne(millisecondsTimeout);

            return successful;
        }

        public static GoFigureProviderBase Save<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            return Provider.Save(settingPath, settingValue, callback);
        }

        public static bool Delete(string settingPath, int millisecondsTimeout = 1000)
        {
            Check.Args.IsNotNull("settingPath", settingPath);

            var wait = new AutoResetEvent(false);
            var successful = false;

            Provider.Delete(settingPath, success =>
            {
                successful = success;
                wait.Set();
            });

            wait.WaitOne(millisecondsTimeout);

            return successful;
        }

        public static GoFigureProviderBase Delete(string settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            return Provider.Delete(settingPath, callback);
        }

        /// <summary>
        /// DefaultConfig calls this overload with the default one-second timeout before falling
        /// back to the configuration file.
        /// </summary>
        public static bool Has(string settingPath, int millisecondsTimeout = 1000)
        {
            Check.Args.IsNotNull("settingPath", settingPath);

            var wait = new AutoResetEvent(false);
            var exists = false;

            Provider.Has(settingPath, exist =>
            {
                exists = exist;
                wait.Set();
            });

            wait.WaitOne(millisecondsTimeout);

            return exists;
        }

        public static GoFigureProviderBase Has(string settingPath, Action<bool> callback)
        {
            Check.Args.IsNotNull("settingPath", settingPath);
            Check.Args.IsNotNull("callback", callback);

            return Provider.Has(settingPath, callback);
        }

        #endregion
    }
}
