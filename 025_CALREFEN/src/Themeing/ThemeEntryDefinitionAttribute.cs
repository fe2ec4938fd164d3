/*
 * Declares a theme entry on a property, and may be applied several times to the same property. It
 * records a sort order, a key, a category and an editor type. The shorter constructors derive the
 * category and the editor type from the key's suffix through CategoryFromKey and
 * EditorTypeFromKey, which throw ArgumentException when no suffix rule matches. MinValue,
 * MaxValue, BabelKey and BabelCategory are not set by any constructor and can only be given as
 * named arguments.
 */
using System;

namespace CALREFEN.Themeing
{
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
  public sealed class ThemeEntryDefinitionAttribute : Attribute
  {
    // ================================================================================
    // SortOrder

    public int SortOrder { get; set; }

    // ================================================================================
    // Key

    public string Key { get; set; }

    // ================================================================================
    // BabelKey

    public string BabelKey { get; set; }

    // ================================================================================
    // Category

    public string Category { get; set; }

    // ================================================================================
    // BabelCategory

    public string BabelCategory { get; set; }

    // ================================================================================
    // EditorType

    public ThemeEntryEditorType EditorType { get; set; }

    // ================================================================================
    // MinValue

    public object MinValue { get; set; }

    // ================================================================================
    // MaxValue

    public object MaxValue { get; set; }

    // ================================================================================
    // EditorTypeFromKey

    public static ThemeEntryEditorType EditorTypeFromKey(string key)
    {
      // Suffixes are checked in this order and the first match wins. For example,
      // "LabelFontWeight" yields FontWeight, "HeaderColumnWidth" yields Double and
      // "GridStrokeThickness" yields LineThickness.
      if (key.EndsWith("BorderThickness")) { return ThemeEntryEditorType.BorderThickness; }
      if (key.EndsWith("Color")) { return ThemeEntryEditorType.Color; }
      if (key.EndsWith("Offset") || key.EndsWith("Spacing") || key.EndsWith("ColumnWidth")) { return ThemeEntryEditorType.Double; }
      if (key.EndsWith("FontSize")) { return ThemeEntryEditorType.FontSize; }
      if (key.EndsWith("FontWeight")) { return ThemeEntryEditorType.FontWeight; }
      if (key.EndsWith("LineStyle")) { return ThemeEntryEditorType.LineStyle; }
      if (key.EndsWith("LineThickness") || key.EndsWith("StrokeThickness")) { return ThemeEntryEditorType.LineThickness; }
      if (key.EndsWith("Margin")) { return ThemeEntryEditorType.Margin; }
      if (key.EndsWith("Opacity")) { return ThemeEntryEditorType.Opacity; }
      if (key.EndsWith("Padding")) { return ThemeEntryEditorType.Padding; }
      if (key.EndsWith("PointSize")) { return ThemeEntryEditorType.PointSize; }
      if (key.EndsWith("BarSize")) { return ThemeEntryEditorType.BarSize; }
      if (key.EndsWith("RelativePosition")) { return ThemeEntryEditorType.RelativePosition; }
      if (key.EndsWith("ValuesPositionMode")) { return ThemeEntryEditorType.ValuesPositionMode; }
      // A key that matches none of the suffixes cannot use the constructors that derive the editor
      // type.
      throw new ArgumentException("No editor type can be computed from '" + key + "'.");
    }

    // ================================================================================
    // CategoryFromKey

    public static string CategoryFromKey(string key)
    {
      // Only two suffixes map to a category, for example "AxisFontSize" to "FontSizes". Any other
      // key throws, so the two-argument constructor works only for such keys.
      if (key.EndsWith("FontSize")) { return "FontSizes"; }
      if (key.EndsWith("ColumnWidth")) { return "ColumnWidths"; }
      throw new ArgumentException("No category can be computed from '" + key + "'.");
    }

    // ================================================================================
    // Constructors

    public ThemeEntryDefinitionAttribute(int sortOrder, string key)
      : this(sortOrder, key, CategoryFromKey(key), EditorTypeFromKey(key))
    { }

    /// <summary>
    /// The category is given explicitly, while the editor type is still derived from the key and
    /// can throw.
    /// </summary>
    public ThemeEntryDefinitionAttribute(int sortOrder, string key, string category)
      : this(sortOrder, key, category, EditorTypeFromKey(key))
    { }

    /// <summary>
    /// All other constructors end here; this one stores the values as given, without checking them.
    /// </summary>
    public ThemeEntryDefinitionAttribute(int sortOrder, string key, string category, ThemeEntryEditorType editorType)
    {
      SortOrder = sortOrder;
      Key = key;
      Category = category;
      EditorType = editorType;
    }
  }
}
