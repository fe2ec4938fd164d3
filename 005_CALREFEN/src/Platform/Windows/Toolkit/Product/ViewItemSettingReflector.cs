/*
 * Describes view item settings as editable entries by reading attributes through reflection.
 * GetThemeEntries turns the ThemeEntryDefinitionAttribute entries on a settings type's
 * theme-overrides property into ThemeEntry objects whose value type and range follow the editor
 * type. GetOptions yields an IProperty for each option-annotated property that passes the process
 * and view filters, and SetOption writes an edited value back and returns the attribute's
 * OnChange. TrendSigmaDisplay values are shown as a SimplifiedSigmaDisplayMode and converted back
 * on set, so ToSimplifiedSigmaProperty and FromSimplifiedSigmaPropertyValue must cover the same
 * modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Extensions;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using UserInterface = CALREFEN.Toolkit.UserInterface;

namespace CALREFEN.Platform.Windows.Toolkit.Product;

public static class ViewItemSettingReflector
{
    /// <summary>
    /// Nullable doubles are boxed into an object array so they can be assigned directly as
    /// AvailableValues.
    /// </summary>
    private static readonly object[] FontSizes = new double?[]
    {
        8, 9, 10, 11, 12, 13, 14, 15, 16,
        18, 20, 22, 24, 26, 28, 30, 32,
        36, 40, 44, 48,
        56, 64, 72, 80, 96
    }.Cast<object>().ToArray();

    /// <summary>
    /// Lazily yields entries and yields none when the named property is absent. An unsupported
    /// editor type throws only when enumeration reaches it, after earlier entries have been
    /// yielded.
    /// </summary>
    public static IEnumerable<ThemeEntry> GetThemeEntries(
        Type settingsType,
        string? typeName = null,
        string themeOverridesPropertyName = nameof(ViewItemSettings.ThemeOverrides),
        string typeKeyDelimiter = ".",
        string keyBabelPrefix = "ThemeEntryLabel_",
        string categoryBabelPrefix = "ThemeEntryCategory_")
    {
        var property = settingsType.GetProperty(themeOverridesPropertyName);
        if (property == null)
        {
            yield break;
        }
        
        // The default type name strips "ViewItemSettings" from the class name:
        // TrendViewItemSettings becomes "Trend", giving keys such as "Trend.LineColor".
        typeName = string.IsNullOrEmpty(typeName) ? settingsType.Name.Replace(nameof(ViewItemSettings), "") : typeName;
        var keyPrefix = typeName + typeKeyDelimiter;
        // The qualified category always uses '.', whatever typeKeyDelimiter is.
        var qualifiedCategoryPrefix = typeName + '.';
        // Inherited attributes count here, and entries come out in ascending SortOrder.
        var editorAttributes = property.GetCustomAttributes(typeof(ThemeEntryDefinitionAttribute), true);
        foreach (var entryDefinition in editorAttributes.OfType<ThemeEntryDefinitionAttribute>().OrderBy(x => x.SortOrder))
        {
            var key = keyPrefix + entryDefinition.Key;

            // Margin, sigma-region and margins-slider editors share Thickness with the margin
            // description. The opacity and slider editors are limited to 0–1, percent to 1–100,
            // and stroke thickness to 1–10.
            var themeEntry = entryDefinition.EditorType switch
            {
                ThemeEntryEditorType.MarginEditor => new ThemeEntry(key) { ValueType = typeof(Thickness), Description = "ThemeEntryDescription_Margin" },
                ThemeEntryEditorType.ColorPicker => new ThemeEntry(key) { ValueType = typeof(System.Windows.Media.Color) },
                ThemeEntryEditorType.NumericEditor => new ThemeEntry(key) { ValueType = typeof(double), MinValue = (double?)entryDefinition.MinValue, MaxValue = (double?)entryDefinition.MaxValue },
                ThemeEntryEditorType.FontSizeEditor => new ThemeEntry(key) { ValueType = typeof(double), AvailableValues = FontSizes },
                ThemeEntryEditorType.FontWeightEditor => new ThemeEntry(key) { ValueType = typeof(FontWeight) },
                ThemeEntryEditorType.StrokeStyleEditor => new ThemeEntry(key) { ValueType = typeof(StrokeStyle) },
                ThemeEntryEditorType.StrokeThicknessEditor => new ThemeEntry(key) { ValueType = typeof(double), MinValue = 1.0, MaxValue = 10.0 },
                ThemeEntryEditorType.SigmaRegionEditor => new ThemeEntry(key) { ValueType = typeof(Thickness), Description = "ThemeEntryDescription_Margin" },
                ThemeEntryEditorType.OpacityEditor or ThemeEntryEditorType.OpacitySliderEditor or ThemeEntryEditorType.SliderEditor => new ThemeEntry(key) { ValueType = typeof(double), MinValue = 0.0, MaxValue = 1.0 },
                ThemeEntryEditorType.MarginsSlider => new ThemeEntry(key) { ValueType = typeof(Thickness), Description = "ThemeEntryDescription_Margin" },
                ThemeEntryEditorType.PercentSliderEditor => new ThemeEntry(key) { ValueType = typeof(double), MinValue = 1.0, MaxValue = 100.0 },
                ThemeEntryEditorType.CoverageValuePosition => new ThemeEntry(key) { ValueType = typeof(ValuesPositionMode) },
                _ => throw new NotSupportedException($"Unsupported ThemeEntryEditorType: '{entryDefinition.EditorType}'")
            };

            // An explicit Babel key or category on the attribute wins over the prefix plus the raw
            // name.
            themeEntry.Category = entryDefinition.BabelCategory ?? categoryBabelPrefix + entryDefinition.Category;
            themeEntry.QualifiedCategory = qualifiedCategoryPrefix + themeEntry.Category;
            themeEntry.DisplayName = entryDefinition.BabelKey ?? keyBabelPrefix + entryDefinition.Key;
            themeEntry.SortOrder = (uint)entryDefinition.SortOrder;

            yield return themeEntry;
        }
    }

    /// <summary>
    /// Yields one entry for each property whose first matching option attribute passes the
    /// in-process, Garmerio, live-only and history-only filters. Properties with no matching
    /// attribute are skipped.
    /// </summary>
    public static IEnumerable<IProperty> GetOptions(this ViewItemSettingBase settings,
        bool withLiveOnly, bool withHistoryOnly,
        string keyBabelPrefix = "ViewItemOptionLabel_",
        string categoryBabelPrefix = "ViewItemOptionCategory_",
        string descriptionBabelPrefix = "ViewItemOptionDescription_")
    {
        // Only properties carrying at least one ViewItemOptionAttribute are considered.
        var properties = settings.GetType().GetProperties()
            .Where(x => x.GetCustomAttributes(typeof(ViewItemOptionAttribute), false).Any()).ToList();

        foreach (var propertyInfo in properties)
        {
            // A property may carry several attributes, and the first one passing every filter
            // supplies all metadata. A live-only attribute is taken only when withLiveOnly is set,
            // for example.
            var attribute = propertyInfo.GetCustomAttributes(typeof(ViewItemOptionAttribute), false)
                .OfType<ViewItemOptionAttribute>()
                .FirstOrDefault(x => (!x.IsInProcessOnly || UserInterface.IsInProcess) &&
                                     (!x.IsGarmerioOnly || UserInterface.IsGarmerio) 
                                     && (!x.IsLiveOnly || withLiveOnly) 
                                     && (!x.IsHistoryOnly || withHistoryOnly));
            if (attribute != null)
            {
                // Without an explicit category, types whose name ends in "SyncMode" go to "View
                // Linking" and everything else to "General", before the prefix is added.
                var category = attribute.Category ??
                               (propertyInfo.PropertyType.Name.EndsWith("SyncMode") ? "View Linking" : "General");
                
                // TrendSigmaDisplay properties are offered as the simplified enum; all others keep
                // their own type and current value.
                var property = propertyInfo.PropertyType != typeof(TrendSigmaDisplay) ? (IProperty)new SimpleProperty(
                    propertyInfo.Name,
                    propertyInfo.PropertyType,
                    propertyInfo.GetValue(settings)) :
                    ToSimplifiedSigmaProperty(propertyInfo.Name,
                        propertyInfo.GetValue(settings) as TrendSigmaDisplay);

                property.DisplayName = attribute.BabelKey ?? keyBabelPrefix + propertyInfo.Name;
                property.Category = attribute.BabelCategory ?? categoryBabelPrefix + category;
                // A description is set only when the attribute declares one; otherwise it stays
                // null.
                property.Description = attribute.HasDescription
                    ? attribute.BabelDescription ?? descriptionBabelPrefix + propertyInfo.Name
                    : null;

                property.MinValue = attribute.MinValue == null ? null : Convert.ToDouble(attribute.MinValue);
                property.MaxValue = attribute.MaxValue == null ? null : Convert.ToDouble(attribute.MaxValue);
                property.EditorType = attribute.EditorType;
                // The annotated values alternate value and label: [1, "One", 2, "Two"] becomes two
                // AnnotatedValue items.
                if (attribute.AnnotatedAvailableValues != null)
                {
                    var length = attribute.AnnotatedAvailableValues.Length;
                    var converted = new List<AnnotatedValue>(length);
                    for (var i = 0; i < length; i += 2)
                    {
                        converted.Add(new AnnotatedValue(attribute.AnnotatedAvailableValues[i], (string) attribute.AnnotatedAvailableValues[i + 1]));
                    }
                    property.AvailableValues = converted.ToArray<object>();
                }
                else
                    property.AvailableValues = attribute.AvailableValues;

                yield return property;
            }
        }
    }

    public static ViewItemOptionOnChange SetOption(this ViewItemSettingBase settings, string propertyName, object? value)
    {
        // An unknown property name is logged and ignored, returning None.
        var propertyInfo = settings.GetType().GetProperty(propertyName);
        if (propertyInfo == null)
        {
            Logger.Warning($"{nameof(ViewItemSettingReflector)}.{nameof(SetOption)} # property '{propertyName}' not found on settings of type '{settings.GetType().Name}'.");
            return ViewItemOptionOnChange.None;
        }
        
        // Only the in-process and Garmerio filters apply here, not the live or history ones, so a
        // value can be set even when GetOptions would hide the option.
        var attribute = propertyInfo.GetCustomAttributes(typeof(ViewItemOptionAttribute), false)
            .OfType<ViewItemOptionAttribute>()
            .FirstOrDefault(x => (!x.IsInProcessOnly || UserInterface.IsInProcess) &&
                                 (!x.IsGarmerioOnly || UserInterface.IsGarmerio));

        if (attribute == null)
        {
            return ViewItemOptionOnChange.None;
        }
        
        // Turns the simplified enum back into a TrendSigmaDisplay before assignment, so the
        // reflection setter receives the real type.
        if (propertyInfo.PropertyType == typeof(TrendSigmaDisplay))
            value = FromSimplifiedSigmaPropertyValue(value);

        propertyInfo.SetValue(settings, value);

        // The returned OnChange tells the caller what follow-up the change needs.
        return attribute.OnChange;
    }

    /// <summary>
    /// Only Lines mode with a factor of exactly 1, 2, 3 or 6 maps to a named mode. Any other factor
    /// or mode, or null, gives None, so a factor of 2.5 round-trips to a default TrendSigmaDisplay.
    /// </summary>
    private static IProperty ToSimplifiedSigmaProperty(string propertyName, TrendSigmaDisplay? sigmaDisplay)
    {
        var mode = SimplifiedSigmaDisplayMode.None;
        if (sigmaDisplay != null && sigmaDisplay.DisplayMode == TrendSigmaDisplayMode.Lines)
        {
            if (sigmaDisplay.SigmaFactor == 1.0)
                mode = SimplifiedSigmaDisplayMode.OneSigma;
            else if (sigmaDisplay.SigmaFactor == 2.0)
                mode = SimplifiedSigmaDisplayMode.TwoSigma;
            else if (sigmaDisplay.SigmaFactor == 3.0)
                mode = SimplifiedSigmaDisplayMode.ThreeSigma;
            else if (sigmaDisplay.SigmaFactor == 6.0)
                mode = SimplifiedSigmaDisplayMode.SixSigma;
        }

        return new SimpleProperty(propertyName, typeof(SimplifiedSigmaDisplayMode), mode);
    }

    private static TrendSigmaDisplay FromSimplifiedSigmaPropertyValue(object? propertyValue)
    {
        // A value that is not this enum type fails on the cast before the switch.
        var mode = (SimplifiedSigmaDisplayMode)propertyValue!;
        switch (mode)
        {
            case SimplifiedSigmaDisplayMode.None:
                return new TrendSigmaDisplay();
            case SimplifiedSigmaDisplayMode.OneSigma:
                return new TrendSigmaDisplay()
                    {DisplayMode = TrendSigmaDisplayMode.Lines, SigmaFactor = 1.0};
            case SimplifiedSigmaDisplayMode.TwoSigma:
                return new TrendSigmaDisplay()
                    {DisplayMode = TrendSigmaDisplayMode.Lines, SigmaFactor = 2.0};
            case SimplifiedSigmaDisplayMode.ThreeSigma:
                return new TrendSigmaDisplay()
                    {DisplayMode = TrendSigmaDisplayMode.Lines, SigmaFactor = 3.0};
            case SimplifiedSigmaDisplayMode.SixSigma:
                return new TrendSigmaDisplay()
                    {DisplayMode = TrendSigmaDisplayMode.Lines, SigmaFactor = 6.0};
            default:
                throw new NotSupportedException($"Unknown {nameof(SimplifiedSigmaDisplayMode)} {mode}");
        }
    }
}
