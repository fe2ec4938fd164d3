/*
 * Describes one configurable value that raises change notifications: its current and default value
 * and its Type, plus metadata such as category, display name, visibility, read-only state, numeric
 * limits, sort order, editor type, allowed values and file extensions.
 */
using System;
using System.ComponentModel;
using CALREFEN.Common.Constants;

namespace CALREFEN.Common
{
	public interface IProperty : INotifyPropertyChanged
	{
		object Value { get; set; }

		bool IsOptional { get; set; }

		object DefaultValue { get; set; }

		/// <summary>
		/// Name is used as an id within an XAML configuration object.
		/// </summary>
		string Name { get; set; }

		Type Type { get; }

		#region Attributes

		string Category { get; set; }

		string Description { get; set; }

		string DisplayName { get; set; }

		bool IsLocalized { get; set; }

		bool IsReadOnly { get; set; }

		bool IsVisible { get; set; }

		double? MinValue { get; set; }

		double? MaxValue { get; set; }

		uint SortOrder { get; set; }

		EditorType EditorType { get; set; }

		object[] AvailableValues { get; set; }

		string[] FileExtensions { get; set; }

		#endregion

	}
}
