/*
 * Text serialization helpers for XML and JSON, plus shortcuts for reading connection strings and
 * appSettings. The serializers write into a memory stream, rewind it and read it back as a string;
 * the deserializers require non-empty input and cast the result to the requested type. The
 * DefaultConfig helpers first ask the current GoFigure provider under a prefixed path. They fall
 * back to the local configuration file only when the provider reports the key missing.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;

namespace GoFig
{
    public static partial class GoFigure
    {
        #region Public Static Classes

        public static class XML
        {
            #region Public Static Methods

            /// <summary>
            /// Serializes by the runtime type, not the declared one, so a derived instance is
            /// written with its own members. A null value yields null, whereas JSON.Serialize
            /// yields the text "null".
            /// </summary>
            public static string Serialize(object value)
            {
                if (value == null)
                    return null;

                var serializer = new XmlSerializer(value.GetType());

                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, value);
                    stream.Flush();
                    // The stream must be rewound before reading; otherwise the reader starts at
                    // the end and returns an empty string.
                    stream.Position = 0;

                    // StreamReader picks the encoding from any byte-order mark the serializer
                    // wrote and otherwise reads UTF-8.
                    var text = new StreamReader(stream).ReadToEnd();

                    return text;
                }
            }

            /// <summary>
            /// Boxes the value and forwards it to the object overload, so the runtime type still
            /// decides which serializer is used.
            /// </summary>
            public static string Serialize<TValue>(TValue value)
            {
                var text = Serialize((object)value);

                return text;
            }

            /// <summary>
            /// Null or empty text throws ArgumentNullException; malformed XML surfaces as the
            /// serializer's InvalidOperationException.
            /// </summary>
            public static TValue Deserialize<TValue>(string xml)
            {
                Check.Args.IsNotNullOrEmpty("xml", xml);

                var serializer = new XmlSerializer(typeof(TValue));

                using (var reader = new StringReader(xml))
                {
                    var value = serializer.Deserialize(reader);
                    return (TValue)value;
                }
            }

            #endregion
        }

        public static class JSON
        {
            #region Public Static Methods

            public static string Serialize(object value)
            {
                // Returns the JSON literal null, so the result is still valid JSON text.
                if (value == null)
                    return "null";

                var serializer = new DataContractJsonSerializer(value.GetType());

                using (var stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, value);
                    stream.Flush();
                    stream.Position = 0;

                    var text = new StreamReader(stream).ReadToEnd();

                    return text;
                }
            }

            public static string Serialize<TValue>(TValue value)
            {
                var text = Serialize((object)value);

                return text;
            }

            public static TValue Deserialize<TValue>(string json)
            {
                Check.Args.IsNotNullOrEmpty("json", json);

                var serializer = new DataContractJsonSerializer(typeof(TValue));

                // The text is encoded as UTF-16 bytes; ReadObject detects UTF-8 and both UTF-16
                // byte orders from the input, so it reads them back correctly.
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    var value = serializer.ReadObject(stream);

                    return (TValue)value;
                }
            }

            #endregion
        }

        #endregion

        #region Public Static Classes

        /// <summary>
        /// Reads local configuration values with a GoFigure override: a value stored under the
        /// prefixed path wins over the configuration file.
        /// </summary>
        public static class DefaultConfig
        {
            /// <summary>
            /// These are the same prefixes the default lookup provider maps to the built-in
            /// providers. With the default setup, "connectionStrings:Main" is served by
            /// GoFigureLocalConnectionStringsProvider as "Main".
            /// </summary>
            public const string ConnectionStringsKeyPrefix = "connectionStrings:";
            public const string AppSettingsKeyPrefix = "appSettings:";

            #region Public Static Methods

            public static bool HasConnectionString(string name)
            {
                Check.Args.IsNotNullOrEmpty("name", name);

                // Uses the blocking Has with its one-second wait. A provider that answers later
                // counts as missing, and the configuration file is checked instead.
                if (GoFigure.Has(ConnectionStringsKeyPrefix + name))
                    return true;

                var hasConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[name] != null;
                return hasConnectionString;
            }

            public static string GetConnectionString(string name, string defaultValue = null)
            {
                Check.Args.IsNotNullOrEmpty("name", name);

                // Has runs before Get so that defaultValue comes back only when neither source
                // holds the name. Get alone would return defaultValue for a missing key and never
                // consult the file.
                if (GoFigure.Has(ConnectionStringsKeyPrefix + name))
                    return GoFigure.Get(ConnectionStringsKeyPrefix + name, defaultValue);

                var connection = System.Configuration.ConfigurationManager.ConnectionStrings[name];

                // A missing entry yields defaultValue, which is null when the argument is omitted.
                if (connection == null)
                    return defaultValue;

                return connection.ConnectionString;
            }

            public static bool HasAppSetting(string name)
            {
                Check.Args.IsNotNullOrEmpty("name", name);

                if (GoFigure.Has(AppSettingsKeyPrefix + name))
                    return true;

                var hasAppSetting = System.Configuration.ConfigurationManager.AppSettings[name] != null;
                return hasAppSetting;
            }

            public static string GetAppSetting(string name, string defaultValue = null)
            {
                Check.Args.IsNotNullOrEmpty("name", name);

                if (GoFigure.Has(AppSettingsKeyPrefix + name))
                    return GoFigure.Get(AppSettingsKeyPrefix + name, defaultValue);

                var setting = System.Configuration.ConfigurationManager.AppSettings[name];
                // AppSettings returns null for an absent key, so ?? substitutes the default; an
                // empty value is kept as the empty string.
                return setting ?? defaultValue;
            }

            #endregion
        }

        #endregion
    }
}
