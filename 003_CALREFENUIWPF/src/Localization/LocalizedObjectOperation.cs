using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.Localization
{
    /// <summary>
    /// Reads a text of the user interface by assembly, dictionary and key; the texts live in the
    /// Babel files, so the key is looked up there in the culture of <see cref="LocalizeDictionary"/>.
    /// </summary>
    public static class LocalizedObjectOperation
    {
        public static string GetString(string assembly, string dictionary, string key)
        {
            return Babel.Babel.GetString(key, LocalizeDictionary.Instance.Culture);
        }
    }
}
