/*
 * Builds the provider that the static GoFigure methods use, the first time Provider is read. If
 * the named configuration section is present, it names one provider type, which is created by
 * reflection. Otherwise a lookup provider is built that routes each setting path by a
 * case-insensitive prefix. A path goes to a provider listed in the lookup section, to the built-in
 * appSettings or connectionStrings provider, or else to an in-memory dictionary provider. Two
 * closures share the prefix map: one picks the provider and the other strips the matched prefix
 * from the path.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;

namespace GoFig
{
    public static partial class GoFigure
    {
        /// <summary>
        /// Taken by LocateUsing(GoFigureProviderBase) while it replaces _providerFactory.
        /// </summary>
        private static readonly object ProviderLock = new object();

        /// <summary>
        /// Replaced as a whole by the LocateUsing overloads. Until then, the first read of Provider
        /// runs LoadDefaultProvider with the default section names, and Lazy's default thread-safe
        /// mode runs that factory once even when threads race.
        /// </summary>
        private static Lazy<GoFigureProviderBase> _providerFactory = new Lazy<GoFigureProviderBase>(LoadDefaultProvider);

        /// <summary>
        /// Each read goes through whatever Lazy is current, so a provider swapped in by LocateUsing
        /// takes effect on the next call.
        /// </summary>
        private static GoFigureProviderBase Provider
        {
            get { return _providerFactory.Value; }
        }

        /// <summary>
        /// This parameterless form matches Func&lt;GoFigureProviderBase&gt;, so it can be handed to
        /// Lazy as a method group; it passes the same names the optional parameters default to.
        /// </summary>
        private static GoFigureProviderBase LoadDefaultProvider()
        {
            var provider = LoadDefaultProvider("gofigure", "gofigure.lookup");
            return provider;
        }

        /// <summary>
        /// The result is either the provider named by sectionName or a
        /// GoFigureLookupByPathProvider. When the first section yields no provider, the lookup
        /// branch builds one.
        /// </summary>
        private static GoFigureProviderBase LoadDefaultProvider(string sectionName = "gofigure",
                                                                string lookupSectionName = "gofigure.lookup")
        {
            // Empty or null names throw before any configuration is read.
            Check.Args.IsNotNullOrEmpty("sectionName", sectionName);
            Check.Args.IsNotNullOrEmpty("lookupSectionName", lookupSectionName);

            // Created up front and captured by providerLocator as the fallback for paths that
            // match no prefix. It starts empty, so reads of such paths return their default until
            // something saves them.
            var dictProvider = new GoFigureDictionaryProvider();

            GoFigureProviderBase provider = null;

            // Try to locate a <gofigure/> configuration section first.
            var configurationSection = ConfigurationManager.GetSection(sectionName) as GoFigureConfigurationSection;
            // A section that is present but of another type makes the as-cast null, so the code
            // falls through to the lookup branch as if the section were missing.
            if (configurationSection != null)
                provider = CreateProviderFromString(configurationSection.ProviderType);

            // If we did not find <gofigure/>, then try locating the lookup-type provider section.
            if (provider == null)
            {
                // Keys are stored upper-invariant so that matching ignores case. Dictionary.Add
                // throws ArgumentException on a duplicate, for example a configured prefix
                // "appSettings:" while includeAppSettings stays true.
                var settingPrefixToProviderMap = new Dictionary<string, GoFigureProviderBase>();

                var lookupSection = ConfigurationManager.GetSection(lookupSectionName) as GoFigureLookupByPathProviderConfigurationSection;

                // Both built-in providers stay on unless a lookup section turns them off. With no
                // configuration at all, the map holds just the two built-in prefixes.
                var includeAppSettingsProvider = true;
                var includeConnectionStringsProvider = true;

                if (lookupSection != null)
                {
                    includeAppSettingsProvider = lookupSection.IncludeAppSettingsProvider;
                    includeConnectionStringsProvider = lookupSection.IncludeConnectionStringsProvider;

                    // Providers are created in configuration order, and one bad providerType
                    // aborts the whole load with GoFigureInvalidProviderTypeException.
                    foreach (GoFigureLookupProviderElement element in lookupSection.Providers)
                    {
                        var providerForSettingPrefix = CreateProviderFromString(element.ProviderType);
                        settingPrefixToProviderMap.Add(element.SettingPrefix.ToUpperInvariant(), providerForSettingPrefix);
                    }
                }

                if (includeAppSettingsProvider)
                    settingPrefixToProviderMap.Add(DefaultConfig.AppSettingsKeyPrefix.ToUpperInvariant(),
                                                   new GoFigureLocalAppSettingsProvider());

                if (includeConnectionStringsProvider)
                    settingPrefixToProviderMap.Add(DefaultConfig.ConnectionStringsKeyPrefix.ToUpperInvariant(),
                                                   new GoFigureLocalConnectionStringsProvider());

                // Scans the keys in the dictionary's enumeration order and returns the first
                // prefix match; for example "appSettings:Timeout" matches "APPSETTINGS:". When one
                // prefix begins another, that order decides the winner, not the prefix length.
                Func<string, GoFigureProviderBase> providerLocator =
                    settingPath =>
                    {
                        var settingPathUpperInvariant = settingPath.ToUpperInvariant();

                        foreach (var settingPrefixUpperInvariant in settingPrefixToProviderMap.Keys)
                        {
                            if (settingPathUpperInvariant.StartsWith(settingPrefixUpperInvariant))
                                return settingPrefixToProviderMap[settingPrefixUpperInvariant];
                        }

                        // Assume dict provider.
                        return dictProvider;
                    };

                // Repeats providerLocator's scan so that the same prefix wins, then cuts that many
                // characters off the original-case path. For example, "appSettings:Timeout"
                // becomes "Timeout", the key the appSettings provider looks up. Unmatched paths
                // reach the dictionary provider unchanged.
                Func<string, string> settingPathRewriter =
                    settingPath =>
                    {
                        var settingPathUpperInvariant = settingPath.ToUpperInvariant();

                        foreach (var settingPrefixUpperInvariant in settingPrefixToProviderMap.Keys)
                        {
                            if (settingPathUpperInvariant.StartsWith(settingPrefixUpperInvariant))
                                return settingPath.Substring(settingPrefixUpperInvariant.Length);
                        }

                        return settingPath;
                    };

                // The closures capture the prefix map and dictProvider, so these objects live as
                // long as the returned provider holds the closures.
                provider = new GoFigureLookupByPathProvider(providerLocator, settingPathRewriter);
            }

            return provider;
        }

        /// <summary>
        /// Resolves the type name with Type.GetType, which searches the calling assembly and
        /// mscorlib unless the name is assembly-qualified, then builds it with its public
        /// parameterless constructor. Any failure is rethrown as
        /// GoFigureInvalidProviderTypeException, carrying the name and the original exception. An
        /// unknown name makes GetType return null, and CreateInstance then throws.
        /// </summary>
        private static GoFigureProviderBase CreateProviderFromString(string providerType)
        {
            try
            {
                var constructProviderType = Type.GetType(providerType);
                // A type that is not a GoFigureProviderBase fails the cast and is reported too.
                var provider = (GoFigureProviderBase)Activator.CreateInstance(constructProviderType);

                return provider;
            }
            catch (Exception ex)
            {
                throw new GoFigureInvalidProviderTypeException(
                    string.Format(CultureInfo.InvariantCulture,
                                  "Invalid GoFigure configuration provider type: \"{0}\".", providerType),
                    ex);
            }
        }
    }
}
