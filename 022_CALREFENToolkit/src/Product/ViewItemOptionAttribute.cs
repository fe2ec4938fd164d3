/*
 * An attribute placed on settings properties to describe one editable view item option: range,
 * allowed values, category, description and editor.
 */
using System;
using CALREFEN.Common.Constants;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// AllowMultiple lets one property carry several of these attributes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public sealed class ViewItemOptionAttribute : Attribute
	{
		public bool IsGarmerioOnly { get; set; }

		public bool IsInProcessOnly { get; set; }

		public bool IsLiveOnly { get; set; }

		public bool IsHistoryOnly { get; set; }

		public string? BabelKey { get; set; }

		public string? Category { get; set; }

		public string? BabelCategory { get; set; }

		public bool HasDescription { get; set; }

		public string? BabelDescription { get; set; }

		/// <summary>
		/// MinValue and MaxValue are typed object, so any boxed value fits. The table settings pass
		/// the ints 0 and 10.
		/// </summary>
		public object? MinValue { get; set; }

		public object? MaxValue { get; set; }

		public object[]? AvailableValues { get; set; }

		public object[]? AnnotatedAvailableValues { get; set; }

		public EditorType EditorType { get; set; }

		public ViewItemOptionOnChange OnChange { get; set; }
	}
}
