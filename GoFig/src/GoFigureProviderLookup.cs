using System;
using System.Configuration;


#region GoFigure Internal Lookup Provider Objects

namespace GoFig {
    // GoFigureLookupProviderElementCollection
    // Configuration collection of lookup provider elements, keyed by setting prefix.
    //
    public class GoFigureLookupProviderElementCollection : ConfigurationElementCollection {
        protected override ConfigurationElement CreateNewElement() {
            return new GoFigureLookupProviderElement();
        }

        /// <summary>
        /// Entries are keyed by setting prefix, so two prefixes may name the same provider type,
        /// and the string indexer looks them up by it.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) {
            return ((GoFigureLookupProviderElement)element).SettingPrefix;
        }

        public GoFigureLookupProviderElement this[int index] {
            get {
                return (GoFigureLookupProviderElement)BaseGet(index);
            }
            set {
                // Removing first makes the setter replace the entry at that position instead of
                // pushing the old entry down one place.
                if (BaseGet(index) != null) {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }
        /// <summary>
        /// The string is a setting prefix, matched against the key from GetElementKey.
        /// </summary>
        new public GoFigureLookupProviderElement this[string settingPrefix] {
            get {
                return (GoFigureLookupProviderElement)BaseGet(settingPrefix);
            }
        }
    }
    

    // GoFigureInvalidProviderTypeException
    // Exception for when no provider type found.
    //
    [Serializable]
    public class GoFigureInvalidProviderTypeException : Exception {
        public GoFigureInvalidProviderTypeException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}

#endregion
