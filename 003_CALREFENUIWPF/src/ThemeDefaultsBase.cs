using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.ComponentModel;
using CALREFEN.Common.IO;
using System.IO;

namespace CALREFEN.UI.WPF
{
	/// <summary>
	/// Provides load/save functionality for Dependency Properties
	/// using a custom theme file format
	/// </summary>
	public abstract class ThemeDefaultsBase : DependencyObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Load values from disk
		/// </summary>
		/// <param name="path">The path to load the values from</param>
		/// <returns>The load was completed successfully</returns>
		public bool Load(string path)
		{
			try
			{
				if (!CalrefenFile.Exists(path))
					return false;

				// Properties are matched by name. Lines naming unknown properties are ignored.
				Dictionary<string, DependencyPropertyDescriptor> dpds = DependencyProperties.ToDictionary(dpd => dpd.Name);
				List<string> lines = new List<string>();
				using (StreamReader sr = new StreamReader(path))
				{
					while (!sr.EndOfStream)
					{
						lines.Add(sr.ReadLine());
					}
				}
				// Each line is "Name value", split at the first space, so values may contain
				// spaces. A line without a space, or a value that fails to convert, is skipped on
				// its own. If a name repeats, the later line wins.
				foreach (var line in lines)
				{
					try
					{
						string name = line.Substring(0, line.IndexOf(' '));
						string value = line.Substring(name.Length + 1);
						DependencyPropertyDescriptor dpd = null;
						if (dpds.TryGetValue(name, out dpd))
						{
							TypeConverter tc = TypeDescriptor.GetConverter(dpd.PropertyType);
							if (tc != null)
							{
								// With the invariant culture, a double saved as 1.5 reads back as
								// 1.5 under any UI culture.
								dpd.SetValue(this, tc.ConvertFromInvariantString(value));
							}
						}
					}
					catch { }
				}

				// True once the file was read, even if some lines were skipped. False if it is
				// missing or unreadable.
				return true;
			}
			catch
			{ }

			return false;
		}

		/// <summary>
		/// Save values to disk
		/// </summary>
		/// <param name="path">The path to save the values to</param>
		/// <returns>The save was completed successfully</returns>
		public bool Save(string path)
		{
			try
			{
				using (StreamWriter sw = CalrefenFile.CreateText(path))
				{
					// Writes one line per property in the format Load reads. A property whose
					// value cannot be converted is left out.
					foreach (DependencyPropertyDescriptor dpd in DependencyProperties)
					{
						try
						{
							TypeConverter tc = TypeDescriptor.GetConverter(dpd.PropertyType);
							if (tc != null)
							{
								sw.WriteLine(dpd.Name + " " + tc.ConvertToInvariantString(dpd.GetValue(this)));
							}
						}
						catch { }
					}
				}

				return true;
			}
			catch
			{ }

			return false;
		}

		/// <summary>
		/// Reset all theme values to their defaults
		/// </summary>
		public void Reset()
		{
			try
			{
				foreach (DependencyPropertyDescriptor dpd in DependencyProperties)
				{
					try
					{
						// Clearing the local value makes the property fall back to its default.
						dpd.ResetValue(this);
					}
					catch { }
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns all Dependency Properties defined in this class
		/// </summary>
		private IEnumerable<DependencyPropertyDescriptor> DependencyProperties
		{
			get
			{
				// All includes properties that hold no local value, so unset ones are saved too.
				// Attached properties and plain CLR properties are excluded.
				return TypeDescriptor.GetProperties(this, new Attribute[] { new PropertyFilterAttribute(PropertyFilterOptions.All) })
					.Cast<PropertyDescriptor>()
					.ToList()
					.Select(DependencyPropertyDescriptor.FromProperty)
					.Where(dpd => dpd != null)
					.Where(dpd => !dpd.IsAttached);
			}
		}

		/// <summary>
		/// Default Constructor
		/// </summary>
		protected ThemeDefaultsBase()
			: base()
		{ }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called when a property has been changed
		/// </summary>
		/// <param name="propertyName">Name of the changed property</param>
		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Called when a dependency property has been changed
		/// </summary>
		/// <param name="d">The DependencyObject owning the property</param>
		/// <param name="e">Property changed data</param>
		protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ThemeDefaultsBase)d).OnPropertyChanged(e.Property.Name);
		}
	}
}
