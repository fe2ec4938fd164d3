/*
 * Describes one editable property: its value and default, its type, display texts, visibility and
 * edit flags, optional numeric bounds, sort order and editor settings such as allowed values and
 * file extensions. Change notification comes through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using CALREFEN.Common.Constants;

namespace CALREFEN.Common
{
    /// <summary>
    /// Interface for a property.
    /// </summary>
    public interface IProperty : INotifyPropertyChanged
    {
        object Value { get; set; }

        bool IsOptional { get; set; }

        object DefaultValue { get; set; }

        string Name { get; set; }

        /// <summary>
        /// The only member without a setter.
        /// </summary>
        Type Type { get; }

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

        object EditorHint { get; set; }

        object[] AvailableValues { get; set; }

        string[] FileExtensions { get; set; }
    }
}
