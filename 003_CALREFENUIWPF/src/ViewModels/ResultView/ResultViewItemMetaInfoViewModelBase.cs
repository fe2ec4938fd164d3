/*
 * Abstract view model that shows meta information for the selected results as a XAML FlowDocument
 * string. A live or historical request stores one MetaInfoViewItemData in _data. DoUpdateDisplay
 * then builds Document from that data by filling in either the user's custom template or the
 * default tag string for the chosen content kind. Subclasses supply each tag's value through
 * GetValueForTag. OnOptionChanged copies the alignment, content kind and template from the
 * settings into fields that DoUpdateDisplay reads, so the display follows the last settings
 * applied.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Result;

#endregion

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
/// <summary>
/// Implements the <see cref="ResultViewItemDataSourcedResultViewModelBase"/> specialized for 
/// <see cref="Toolkit.Product.ViewItemType.MetaInformation"/>.
/// </summary>
public abstract class ResultViewItemMetaInfoViewModelBase : ResultViewItemDataSourcedResultViewModelBase, ILocalizableViewModel
{
/// <summary> Used for template parsing. </summary>
static readonly Regex TagRegex = new(@"[{](?<Name>\w+)(?<Format>[^}]*)[}]");

string? _document;
VerticalAlignment _verticalAlignment;

Toolkit.Product.VerticalContentAlignment _verticalContentAlignment;
Toolkit.ResultView.MetaInfoViewItemData? _data;
Toolkit.Product.MetaInfoViewItemContent _content;
string? _documentTemplate;

protected ResultViewItemMetaInfoViewModelBase(ResultViewItemViewModel item) : base(item)
   {
   Theme = global::CALREFEN.UI.WPF.Theming.ThemeManager2.CreateIndividualTheme("ResultViewItemMetaInfoViewModel",
                                                       global::CALREFEN.Platform.Windows.Toolkit.Product.ViewItemSettingReflector.GetThemeEntries(typeof(Toolkit.Product.MetaInfoViewItemSettings)));
   OptionalHistoricalSelection = null;
   // Live data needs only a result selection, while historical data also needs a measurement
   // point, which DoGetHistoricalData reads.
   RequiredLiveSelection = new ResultViewsEventType[] { ResultViewsEventType.SelectedResultsChanged };
   RequiredHistoricalSelection = new ResultViewsEventType[] { ResultViewsEventType.SelectedResultsChanged, ResultViewsEventType.CurrentMeasurementPointChanged};
   }

public override object? Result => _data;

protected override void DoClear()
   {
   _data = null;

   DoUpdateDisplay();
   }

protected override void DoGetLiveData(Toolkit.ResultView.IViewItemLiveDataSource dataSource,
                                      Toolkit.Product.ViewItemSetting            model,
                                      ResultViewUserSelectionState               selection)
   {
   var settings = (Toolkit.Product.MetaInfoViewItemSettings)model.Settings;
   var ids = EffectiveResultDescriptions.Select(x => x.ResultID).ToList();
   var filter = settings.Filter;

   var ds = (Toolkit.ResultView.IMetaInfoViewItemLiveDataSource)dataSource;
   // With no effective results, no request is made and _data becomes null, so DoUpdateDisplay
   // clears Document.
   _data = ids.Any() ? ds.GetNewestMetaInfoViewItemData(InstanceId, ids, filter) : null;
   }

protected override void DoGetHistoricalData(Object                          dataSource,
                                            Guid                            requestId,
                                            Toolkit.Product.ViewItemSetting model,
                                            ResultViewUserSelectionState    selection)
   {
   var infos = EffectiveResultDescriptions;
   var ids = infos.Select(x => x.ResultID).ToList();
   // If no point is selected, the default point value is used rather than an exception being
   // thrown.
   var point = selection.CurrentMeasurementPoint.GetValueOrDefault();
   var ds = (Toolkit.ResultView.IMetaInfoViewItemDataSource)dataSource;

   RequestHistoricalDataCancellable(ref _data,
                                    () => ds.GetMetaInfoViewItemData(requestId,
                                                                     ids,
                                                                     point.RunId,
                                                                     point.UnitId,
                                                                     point.UnitCreateTime,
                                                                     point.Index ?? 1));
   }

protected override void DoUpdateDisplay()
   {
   if(_data == null)
      {
      Document = null;
      return;
      }

   // This cast works on the underlying numeric value, so the toolkit enum's members must line up
   // numerically with the WPF VerticalAlignment members.
   VerticalAlignment = (VerticalAlignment)_verticalContentAlignment;

   if(_content == Toolkit.Product.MetaInfoViewItemContent.CustomTemplate)
      Document = CreateDocument(_documentTemplate);
   else
      Document = CreateDocument(Toolkit.Product.MetaInfoViewItemContentExtensions.ToDefaultFormattedTag(_content));
   }

string? CreateDocument(string? template)
   {
   if(template == null)
      return null;

   template = TagRegex.Replace(template,
                               match=>
                                  {
                                  // _data is known to be non-null here because DoUpdateDisplay
                                  // returns early when it is null.
                                  Object? value = GetValueForTag(match.Groups["Name"].Value, _data!);
                                  string? format = match.Groups["Format"]?.Value;

                                  // A tag whose value is unknown or null disappears from the
                                  // output rather than leaving the literal tag text.
                                  if(value == null) 
                                     return string.Empty;

                                  if(string.IsNullOrEmpty(format))
                                     return $"{value}";

                                  // The captured format is spliced into a composite format item,
                                  // for example ":N2" becomes "{0:N2}" and ",8" becomes "{0,8}",
                                  // so any standard .NET format or alignment works.
                                  return string.Format("{0" + format + "}", value);
                                  });

   // Text already starting with <FlowDocument is returned as is. Other markup starting with < is
   // wrapped in a themed FlowDocument, and plain text such as "Run 5" is first put into a centered
   // Paragraph.
   if(!template.StartsWith("<FlowDocument"))
      template = $"<FlowDocument FontSize=\"{{ThemeLookup FontSize}}\" FontFamily=\"{{ThemeLookup DefaultFontFamily}}\" PagePadding=\"0\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">{(template.StartsWith("<") ? template : $"<Paragraph TextAlignment=\"Center\">{template}</Paragraph>")}</FlowDocument>";

   return template;
   }

protected abstract Object? GetValueForTag(string tag, Toolkit.ResultView.MetaInfoViewItemData data);

/// <summary>
/// Sets the given value (which is a double!) to the display control.
/// </summary>
/// <param name="value"></param>
protected override bool SetValue(object? value)
   {
   return true;
   }

/// <summary>
/// Gets the flowdocument to display.
/// </summary>
public String? Document
   {
   get => _document;
   set
      {
      // Skipping equal values avoids raising PropertyChanged, and re-rendering the document, when
      // nothing changed.
      if(value == _document) return;

      _document = value;
      OnPropertyChanged(nameof(Document));
      }
   }

/// <summary>
/// Gets the vertical alignment to display.
/// </summary>
public VerticalAlignment VerticalAlignment
   {
   get => _verticalAlignment;
   set
      {
      if(value == _verticalAlignment) return;

      _verticalAlignment = value;
      OnPropertyChanged(nameof(VerticalAlignment));
      }
   }

public override Toolkit.Product.Theming.Theme3Base Theme { get; }

/// <inheritdoc/>
protected override void UpdateOptionVisibility(Toolkit.Product.ViewItemSettingBase settings, Common.IProperty option)
   {
   var model = (Toolkit.Product.MetaInfoViewItemSettings)settings;

   if(option.Name == "Document")
      option.IsVisible = model.Content == Toolkit.Product.MetaInfoViewItemContent.CustomTemplate;
   }

/// <inheritdoc/>
protected override void OnOptionChanged(Toolkit.Product.ViewItemSettingBase  settings,
                                        Toolkit.Product.ViewItemOptionOnChange onChange,
                                        string? propertyName = null)
   {
   var model = (Toolkit.Product.MetaInfoViewItemSettings)settings;

   Theme.LoadLocalValuesFromSerializedDictionary(model.ThemeOverrides!, true);

   // These fields are cached so that DoUpdateDisplay can use them without the settings object.
   _verticalContentAlignment = model.VerticalAlignment;
   _content = model.Content;
   _documentTemplate = model.Document;

   base.OnOptionChanged(settings, onChange, propertyName);
   }

public void Localize()
   {
   // Localizing only queues a display update, which rebuilds Document from the current data and
   // template.
   EnqueueUpdates(UpdateAction.UpdateDisplay);
   }
}
}
