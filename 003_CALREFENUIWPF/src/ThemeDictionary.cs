/*
 * Resource dictionary whose merged content is swapped by setting Theme. The name is encoded as a
 * file name under a Themes folder beside the executing assembly, and that XAML is parsed. A
 * ResourceDictionary result replaces all merged dictionaries.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;
using CALREFEN.Common.Utility;

namespace CALREFEN.UI.WPF
{
	public class ThemeDictionary : ResourceDictionary
	{
		private string _theme;
		public string Theme
		{
			get { return this._theme; }
			set
			{
				if (value == _theme)
					return;

				this._theme = value;
				LoadTheme();
			}
		}

		private void LoadTheme()
		{
			var curPath = Assembly.GetExecutingAssembly().Location;

			ResourceDictionary dict;
			using (var xamlReader = new XamlXmlReader(Path.Combine(Path.GetDirectoryName(curPath), "Themes", FileSystemUtility.EncodeFilename(this._theme + ".xaml"))))
			{
				dict = System.Windows.Markup.XamlReader.Load(xamlReader) as ResourceDictionary;
			}
			// If the file parses to anything other than a ResourceDictionary, the current merged
			// dictionaries stay in place.
			if (dict != null)
			{
				MergedDictionaries.Clear();
				MergedDictionaries.Add(dict);
			}
		}
	}
}
