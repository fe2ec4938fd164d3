using System;

namespace CALREFEN.Toolkit.Product.Theming
{
  /// <summary>
  /// Offers methods for parsing theme entry specifications as provided
  /// by key constants classes.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
  public sealed class ThemeEntryDefinitionAttribute : Attribute
  {
    /// <summary>
    /// Sort order of the theme entry.
    /// </summary>
    public int SortOrder { get; set; }

    /// <summary>
    /// Key identifies the theme entry.
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Provides a babel key for a DisplayName
    /// </summary>
    public string BabelKey { get; set; }

    public string Category { get; set; }

    public string BabelCategory { get; set; }

    public ThemeEntryEditorType EditorType { get; set; }


    /// <summary>
    /// Min-Value
    /// </summary>
    public object MinValue { get; set; }

    /// <summary>
    /// Max-Value
    /// </summary>
    public object MaxValue { get; set; }

    /// <summary>
    /// Helper method that calculates the editor type from its key.
    /// Almost all supported theme entries have standard keys so that
    /// this method will work with all of them.
    /// </summary>
    /// <param name="key"><see cref="string" /> with key to compute the <see cref="ThemeEntryEditorType"/> for.</param>
    /// <returns>The respective <see cref="ThemeEntryEditorType"/>.</returns>
    public static ThemeEntryEditorType EditorTypeFromKey(string key)
    {
      // Suffixes are tested in this order and the first match wins; "BorderThickness" must precede
      // any broader thickness check.
      if (key.EndsWith("BorderThickness"))
        return ThemeEntryEditorType.BorderThickness;

      if (key.EndsWith("Color"))
        return ThemeEntryEditorType.Color;

      // "ColumnWidth" and "MinWidth" map to plain doubles, while "FontSize" gets its own editor
      // further down.
      if (key.EndsWith("Offset")
          || key.EndsWith("Spacing")
          || key.EndsWith("ColumnWidth")
          || key.EndsWith("MinWidth"))
        return ThemeEntryEditorType.Double;

      if (key.EndsWith("FontSize"))
        return ThemeEntryEditorType.FontSize;

      if (key.EndsWith("FontWeight"))
        return ThemeEntryEditorType.FontWeight;

      if (key.EndsWith("LineStyle"))
        return ThemeEntryEditorType.LineStyle;

      if (key.EndsWith("LineThickness")
          || key.EndsWith("StrokeThickness"))
        return ThemeEntryEditorType.LineThickness;

      if (key.EndsWith("Margin"))
        return ThemeEntryEditorType.Margin;

      if (key.EndsWith("Opacity"))
        return ThemeEntryEditorType.Opacity;

      if (key.EndsWith("Padding"))
        return ThemeEntryEditorType.Padding;

      if (key.EndsWith("PointSize"))
        return ThemeEntryEditorType.PointSize;

      if (key.EndsWith("BarSize"))
        return ThemeEntryEditorType.BarSize;

      if (key.EndsWith("RelativePosition"))
        return ThemeEntryEditorType.RelativePosition;

      if (key.EndsWith("ValuesPositionMode"))
        return ThemeEntryEditorType.ValuesPositionMode;

      // Keys with no known suffix cannot use the key-only constructors; pass an explicit editor
      // type instead.
      throw new ArgumentException("No editor type can be computed from '" + key + "'.");
    }

    /// <summary>
    /// Helper method that gets a category from a given key using the following calculation schema:
    /// <list type="number">
    /// <item><description>Key ends with "FontSize" -> Category "FontSizes"</description></item>
    /// <item><description>Key ends with "ColumnWidth" -> Category "ColumnWidths"</description></item>
    /// </list>
    /// Throws exceptions for all other keys.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <returns>Category.</returns>
    public static string CategoryFromKey(string key)
    {
      // Only font sizes and column widths have derivable categories; other keys need the
      // constructor that takes a category.
      if (key.EndsWith("FontSize"))
        return "FontSizes";
      if (key.EndsWith("ColumnWidth"))
        return "ColumnWidths";

      throw new ArgumentException("No category can be computed from '" + key + "'.");
    }

    /// <summary>
    /// Creates a definition whose category and editor type are computed from the key.
    /// </summary>
    public ThemeEntryDefinitionAttribute(int sortOrder, string key)
      : this(sortOrder, key, CategoryFromKey(key), EditorTypeFromKey(key))
    {
    }

    /// <summary>
    /// Creates a definition whose editor type is computed from the key.
    /// </summary>
    public ThemeEntryDefinitionAttribute(int sortOrder, string key, string category)
      : this(sortOrder, key, category, EditorTypeFromKey(key))
    {
    }

    /// <summary>
    /// Creates a definition with the given sort order, key, category and editor type.
    /// </summary>
    public ThemeEntryDefinitionAttribute(int sortOrder, string key, string category,
      ThemeEntryEditorType editorType)
    {
      SortOrder = sortOrder;
      Key = key;
      Category = category;
      EditorType = editorType;
    }
  }
}
