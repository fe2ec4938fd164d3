/*
 * Loads a resource dictionary from a serialized string or from a Uri, and serializes string-keyed
 * theme entries. A flag makes serialization return null for an empty dictionary.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Toolkit.Product.Theming
{
    public interface ITheme2Persistor
    {
        Dictionary<object, object> LoadResourceDictionary(string serializedResourceDictionary);

        Dictionary<object, object> LoadResourceDictionary(Uri uri);

        string SerializeEntries(Dictionary<string, ThemeEntry> entries,
            bool returnNullIfDictionaryIsEmpty);
    }
}
