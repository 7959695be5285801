/*
 * Tests the GoFigure static facade against each kind of provider it can be pointed at. Each test
 * first installs a provider through LocateUsing or LocateUsingLocalConfiguration, then drives
 * Save, Has, Get and Delete through the facade and checks both the answers and where values end
 * up. Because the located provider is shared state of the whole facade, the assembly attribute
 * turns off parallel test runs. The lookup-section test needs its own configuration file, so it
 * runs its calls in a separate application domain and passes back one joined string.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.Caching;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GoFig.Tests
{
    /// <summary>
    /// The GoFig library's uses, through the static GoFigure facade or the provider handed to it,
    /// with the error paths each use rests on.
    /// </summary>
    public class GoFigureTests
    {
        /// <summary>
        /// The provider is located three ways: as an instance, as a factory and as a Lazy. Each
        /// LocateUsing call replaces the one before, so later reads see only the newest provider.
        /// </summary>
        [Fact]
        public void ProviderPickedInCodeServesStringPaths()
        {
            var provider = new GoFigureDictionaryProvider();
            // Until another LocateUsing call, every facade call goes to this dictionary.
            GoFigure.LocateUsing(provider);

            Assert.True(GoFigure.Save("colour", "blue"));
            Assert.True(GoFigure.Has("colour"));
            Assert.Equal("blue", GoFigure.Get("colour", "none"));
            Assert.True(GoFigure.Delete("colour"));
            Assert.False(GoFigure.Has("colour"));
            // A deleted or absent path gives the caller's default instead of throwing.
            Assert.Equal("none", GoFigure.Get("colour", "none"));

            // Collects callback arguments in call order; with this provider, each callback has run
            // by the time the assertion reads the list.
            var answers = new List<object>();
            // The callback form of Save returns the located provider itself, not a bool.
            Assert.Same(provider, GoFigure.Save("size", 3, saved => answers.Add(saved)));
            GoFigure.Has("size", exists => answers.Add(exists));
            GoFigure.Get("size", 0, value => answers.Add(value));
            GoFigure.Delete("size", deleted => answers.Add(deleted));
            Assert.Equal(new object[] { true, true, 3, true }, answers);

            // The factory builds a dictionary that already holds size = 5, so Get gives 5 and not
            // the default 0.
            GoFigure.LocateUsing(() => new GoFigureDictionaryProvider(new Dictionary<string, object> { { "size", 5 } }));
            Assert.Equal(5, GoFigure.Get("size", 0));
            // The Lazy yields the first provider, where size was deleted above, so Get falls back
            // to 0.
            GoFigure.LocateUsing(new Lazy<GoFigureProviderBase>(() => provider));
            Assert.Equal(0, GoFigure.Get("size", 0));

            // The cast picks the string overload; a null path is rejected with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => GoFigure.Get((string)null, 0));
        }

        [Fact]
        public void UriPathsReachTheProviderAsTheirStringForm()
        {
            var settingPath = new Uri("gofig://app/colour");
            GoFigure.LocateUsing(new GoFigureDictionaryProvider());

            Assert.True(GoFigure.Save(settingPath, "red"));
            Assert.Equal("red", GoFigure.Get(settingPath.ToString(), "none"));
            Assert.True(GoFigure.Has(settingPath));
            string callbackValue = null;
            GoFigure.Get(settingPath, "none", value => callbackValue = value);
            Assert.Equal("red", callbackValue);
            Assert.True(GoFigure.Delete(settingPath));
            Assert.Equal("none", GoFigure.Get(settingPath, "none"));

            // The cast picks the Uri overload, which also rejects null.
            Assert.Throws<ArgumentNullException>(() => GoFigure.Has((Uri)null));
        }

        [Fact]
        public void DefaultProviderReadsLocalConfigurationByPrefix()
        {
            // With no section name, the provider reads this test run's config file, which must
            // give appSettings Greeting = Hello and connection string Main.
            GoFigure.LocateUsingLocalConfiguration();

            Assert.Equal("Hello", GoFigure.Get("appSettings:Greeting", "none"));
            // Prefix matching ignores case: "APPSETTINGS:" reaches the same appSettings entry as
            // "appSettings:".
            Assert.Equal("Hello", GoFigure.Get("APPSETTINGS:Greeting", "none"));
            Assert.Equal("Data Source=settings.db", GoFigure.Get("ConnectionStrings:Main", "none"));
            Assert.False(GoFigure.Has("appSettings:Missing"));

            // A path without a known prefix does not look in appSettings; it goes to a store that
            // accepts saves, as the next two lines show.
            Assert.False(GoFigure.Has("Greeting"));
            Assert.True(GoFigure.Save("Greeting", "Hi"));
            Assert.Equal("Hi", GoFigure.Get("Greeting", "none"));

            // Prefixed paths are read-only: Save and Delete throw NotSupportedException whose
            // message names the XML element.
            var appSettingsSave = Assert.Throws<NotSupportedException>(() => GoFigure.Save("appSettings:Greeting", "Hi"));
            Assert.Contains("<appSettings/>", appSettingsSave.Message);
            var connectionStringsDelete = Assert.Throws<NotSupportedException>(() => GoFigure.Delete("connectionStrings:Main"));
            Assert.Contains("<connectionStrings/>", connectionStringsDelete.Message);
        }

        [Fact]
        public void GoFigureSectionNamesTheProvider()
        {
            // The argument names a gofigure section in the config file; this one lets the bare
            // path "Greeting" resolve from appSettings.
            GoFigure.LocateUsingLocalConfiguration("gofigure.appSettingsOnly");
            Assert.Equal("Hello", GoFigure.Get("Greeting", "none"));

            // The bad provider type named in this section is only reported on first use. Here that
            // is Has, not the locate call.
            GoFigure.LocateUsingLocalConfiguration("gofigure.broken");
            var error = Assert.Throws<GoFigureInvalidProviderTypeException>(() => GoFigure.Has("Greeting"));
            Assert.Contains("GoFig.NoSuchProvider", error.Message);
        }

        [Fact]
        public void LookupSectionRoutesEachPrefixToItsOwnProvider()
        {
            // The lookup section name is fixed, so this test reads its own config file in an
            // application domain of its own.
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lookup.config")
            };
            // The new domain gets Lookup.config as its configuration file and shares this domain's
            // base directory.
            var domain = AppDomain.CreateDomain("LookupSection", null, setup);
            try
            {
                // DoCallBack runs the static method inside the other domain, so its GoFigure state
                // is separate from this domain's.
                domain.DoCallBack(UseLookupSection);
                // Traced: Greeting comes from appSettings, "ONE:key" finds the value saved under
                // "one:key" (so prefixes ignore case), two gives 2, and bare "key" gives none. Has
                // is False and Save is True, because the connectionStrings path falls to the
                // dictionary.
                Assert.Equal("Hello|1|2|none|False|True", domain.GetData("answer"));
            }
            finally
            {
                // Unloading in finally frees the domain even when the assertion fails.
                AppDomain.Unload(domain);
            }
        }

        private static void UseLookupSection()
        {
            // Inside the new domain this reads Lookup.config's lookup section.
            GoFigure.LocateUsingLocalConfiguration();

            GoFigure.Save("one:key", "1");
            GoFigure.Save("two:key", "2");
            var answer = string.Join("|",
                                     GoFigure.Get("appSettings:Greeting", "none"),
                                     GoFigure.Get("ONE:key", "none"),
                                     GoFigure.Get("two:key", "none"),
                                     GoFigure.Get("key", "none"),
                                     // includeConnectionStrings="false": the path falls to the
                                     // in-memory dictionary, which takes saves.
                                     GoFigure.Has("connectionStrings:Main"),
                                     GoFigure.Save("connectionStrings:Main", "x"));

            // The string is stored on the domain so the test can read it with GetData after
            // DoCallBack returns.
            AppDomain.CurrentDomain.SetData("answer", answer);
        }

        [Fact]
        public void DefaultConfigReadsGoFigureThenTheConfigFile()
        {
            GoFigure.LocateUsingLocalConfiguration();

            // DefaultConfig answers by name alone, with no prefix: appSettings and connection
            // strings come from the config file when no provider overrides them.
            Assert.True(GoFigure.DefaultConfig.HasAppSetting("Greeting"));
            Assert.Equal("Hello", GoFigure.DefaultConfig.GetAppSetting("Greeting"));
            Assert.Equal("none", GoFigure.DefaultConfig.GetAppSetting("Missing", "none"));
            Assert.True(GoFigure.DefaultConfig.HasConnectionString("Main"));
            Assert.Equal("Data Source=settings.db", GoFigure.DefaultConfig.GetConnectionString("Main"));
            Assert.False(GoFigure.DefaultConfig.HasConnectionString("Missing"));
            Assert.Equal("none", GoFigure.DefaultConfig.GetConnectionString("Missing", "none"));

            // A provider key made of AppSettingsKeyPrefix + name is read before the config file:
            // Greeting now comes from the dictionary. Main still comes from the file because the
            // dictionary lacks it.
            GoFigure.LocateUsing(new GoFigureDictionaryProvider(new Dictionary<string, object>
            {
                { GoFigure.DefaultConfig.AppSettingsKeyPrefix + "Greeting", "Hi from GoFig" }
            }));
            Assert.Equal("Hi from GoFig", GoFigure.DefaultConfig.GetAppSetting("Greeting"));
            Assert.Equal("Data Source=settings.db", GoFigure.DefaultConfig.GetConnectionString("Main"));

            // An empty name throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => GoFigure.DefaultConfig.HasAppSetting(""));
            Assert.Throws<ArgumentNullException>(() => GoFigure.DefaultConfig.GetConnectionString(""));
        }

        [Fact]
        public void XmlAndJsonRoundTrip()
        {
            var point = new Point { X = 3, Label = "here" };

            // Each serializer must restore both an int and a string property.
            var fromXml = GoFigure.XML.Deserialize<Point>(GoFigure.XML.Serialize(point));
            var fromJson = GoFigure.JSON.Deserialize<Point>(GoFigure.JSON.Serialize(point));

            Assert.Equal(new object[] { 3, "here" }, new object[] { fromXml.X, fromXml.Label });
            Assert.Equal(new object[] { 3, "here" }, new object[] { fromJson.X, fromJson.Label });
            // Null is handled differently: XML serialization returns null, while JSON gives the
            // literal text "null".
            Assert.Null(GoFigure.XML.Serialize(null));
            Assert.Equal("null", GoFigure.JSON.Serialize(null));
        }

        public class Point
        {
            public int X { get; set; }

            public string Label { get; set; }
        }

        [Fact]
        public void ObjectCacheProviderWritesThroughAndReadsFromTheCache()
        {
            var source = new GoFigureDictionaryProvider();
            // A named MemoryCache of its own lets the test look into the cache directly. Each key
            // gets a fresh CacheItemPolicy, which by default never expires.
            var cache = new MemoryCache("GoFigTests");
            GoFigure.LocateUsing(new GoFigureObjectCacheProvider(source, cache, key => new CacheItemPolicy()));

            Assert.True(GoFigure.Save("colour", "green"));
            Assert.Equal("green", cache["colour"]);
            // Deleting from the source behind the cache's back still leaves Has and Get answering
            // from the cache.
            source.Delete("colour", deleted => { });
            Assert.True(GoFigure.Has("colour"));
            Assert.Equal("green", GoFigure.Get("colour", "none"));

            Assert.True(GoFigure.Save("colour", "teal"));
            Assert.Equal("teal", cache["colour"]);
            // Delete also drops the cache entry, so Has turns false.
            Assert.True(GoFigure.Delete("colour"));
            Assert.False(cache.Contains("colour"));
            Assert.False(GoFigure.Has("colour"));

            // A read that misses the cache fills it from the source; a missing key does not.
            source.Save("shape", "round", saved => { });
            // This Get misses the cache, reads "round" from the source and stores it in the cache.
            Assert.Equal("round", GoFigure.Get("shape", "none"));
            Assert.Equal("round", cache["shape"]);
            // A missing key returns the default without putting anything in the cache.
            Assert.Equal("none", GoFigure.Get("size", "none"));
            Assert.False(cache.Contains("size"));

            // A save that the source refuses keeps the source's old value.
            GoFigure.LocateUsing(new GoFigureObjectCacheProvider(new RefusingProvider(), cache, key => new CacheItemPolicy()));
            // The source reports false, and the cache is not given "new". Get then reads "old"
            // from the source.
            Assert.False(GoFigure.Save("kept", "new"));
            Assert.Equal("old", GoFigure.Get("kept", "none"));
        }

        /// <summary>
        /// Stores nothing on save and reports failure, while reads still come from the preset
        /// dictionary.
        /// </summary>
        private class RefusingProvider : GoFigureDictionaryProvider
        {
            public RefusingProvider()
                : base(new Dictionary<string, object> { { "kept", "old" } })
            {
            }

            protected override void SaveSetting<TValue>(string settingPath, TValue settingValue, Action<bool> callback)
            {
                callback(false);
            }
        }

        [Fact]
        public void ApplicationAndUserSettingsProviderSavesUserSettings()
        {
            var settings = new TestSettings();
            // The provider maps setting paths to properties of this ApplicationSettingsBase
            // subclass.
            GoFigure.LocateUsing(new GoFigureLocalApplicationAndUserSettingsProvider(settings));

            Assert.True(GoFigure.Save("Nickname", "Fig"));
            Assert.Equal("Fig", GoFigure.Get("Nickname", "none"));
            // Save writes through to the settings object's own property.
            Assert.Equal("Fig", settings.Nickname);
            Assert.True(GoFigure.Delete("Nickname"));
            // After Delete, Has is false even though the property declares a default value.
            Assert.False(GoFigure.Has("Nickname"));
            Assert.True(GoFigure.Save("Nickname", "Figgy"));
            Assert.Equal("Figgy", GoFigure.Get("Nickname", "none"));
            // A name with no matching property gives false and the default, not an exception.
            Assert.False(GoFigure.Has("Unknown"));
            Assert.Equal("none", GoFigure.Get("Unknown", "none"));

            Assert.Equal("GoFig", GoFigure.Get("Product", "none"));
            // The application-scoped Product can be read but not saved: Save throws
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => GoFigure.Save("Product", "Other"));
        }

        public class TestSettings : ApplicationSettingsBase
        {
            [UserScopedSetting]
            [DefaultSettingValue("Anonymous")]
            public string Nickname
            {
                get { return (string)this["Nickname"]; }
                set { this["Nickname"] = value; }
            }

            [ApplicationScopedSetting]
            [DefaultSettingValue("GoFig")]
            public string Product
            {
                get { return (string)this["Product"]; }
            }
        }

        [Fact]
        public void LookupByPathProviderUsesTheCallersLocatorAndRewriter()
        {
            var target = new GoFigureDictionaryProvider();
            // The locator picks target only for "known/" paths and returns null otherwise. The
            // rewriter strips the prefix, so "known/colour" is stored under "colour".
            GoFigure.LocateUsing(new GoFigureLookupByPathProvider(
                settingPath => settingPath.StartsWith("known/") ? target : null,
                settingPath => settingPath.Substring("known/".Length)));

            Assert.True(GoFigure.Save("known/colour", "amber"));
            var stored = "none";
            target.Get("colour", "none", value => stored = value);
            Assert.Equal("amber", stored);
            // A relative Uri's string form is "known/colour", so it takes the same route.
            Assert.Equal("amber", GoFigure.Get(new Uri("known/colour", UriKind.Relative), "none"));

            // With no provider found, Has answers false, but Get, Save and Delete throw
            // GoFigureProviderNotFoundException.
            Assert.False(GoFigure.Has("other/colour"));
            Assert.Throws<GoFigureProviderNotFoundException>(() => GoFigure.Get("other/colour", "none"));
            Assert.Throws<GoFigureProviderNotFoundException>(() => GoFigure.Save("other/colour", "x"));
            Assert.Throws<GoFigureProviderNotFoundException>(() => GoFigure.Delete("other/colour"));
        }
    }
}
