/*
 * A dialog for choosing one or more calculation results from a list, with an option to load a
 * constant result from a file. It records the selection it opened with. On OK, or after a
 * successful file load, it compares the new selection with that record and invokes the callback
 * only if they differ. In single-selection mode, a double-click acts like OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.UI;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;


public class SelectOutputResultDialogViewModel : MessageDialogViewModel
{
    /// <summary>
    /// The selection at opening; a null input becomes an empty list so that SetResults can always
    /// compare against it.
    /// </summary>
    private readonly List<ResultDescription> _oldSelectedResults;
    /// <summary>
    /// Called with the old and new selections, in their original order.
    /// </summary>
    private readonly Action<List<ResultDescription>, List<ResultDescription>> _onSelectedResultsChanged;


    public MessageDialogHostViewModel DialogHost { get; private set; }
    public RelayCommand SelectResultFromFileCommand { get; private set; }

    private void SelectResultFromFile()
    {
        DialogHost.ShowOpenFileDialog("OpenSpectrumTitle".Localize(), "OpenSpectrumFilter".Localize(), OnSpectrumSelected);
    }

    /// <summary>
    /// GetValue is called only to check that the loaded data decodes, and its result is discarded.
    /// Any exception from the file read or the decoding shows an error and keeps the dialog open.
    /// </summary>
    private void OnSpectrumSelected(string fileName)
    {
        ConstantResultDescription spc;

        try
        {
            spc = new ConstantResultDescription
                  {
                      ResultLabel = new FileInfo(fileName).Name,
                      ResultType = ResultType.SingleConstant,
                      Data = NamedByteData.Load(fileName)
                  };

            ConstantResultValueDecoder.GetValue(spc);
        }
        catch(Exception ex)
        {
            DialogHost.ShowDialog(MessageDialogStyle.UserError, "OpenSpectrumFailedTitle".Localize(), new LocalizableText("OpenSpectrumFailedMessage {0:OriginalError}", ex.GetLocalizableMessage()), new MessageDialogButtonViewModel("OK".Localize(), true, true));
            return;
        }

        // A successful load replaces the whole selection with this single result and closes the
        // dialog.
        SetResults([spc]);
        Close();
    }


    public SelectOutputResultDialogViewModel(string            caption,
                                             bool              allowMultiSelection,
                                             bool              allowSelectionFromFile,
                                             MessageDialogHostViewModel dialogHost,
                                             List<ResultDescription>    results,
                                             List<ResultDescription>    selectedResults,
                                             AvailableOutputsCache      availableOutputsCache,
                                             Action<List<ResultDescription>, List<ResultDescription>> onSelectedResultsChanged)
    {
        _oldSelectedResults = selectedResults ?? [];
        _onSelectedResultsChanged = onSelectedResultsChanged;
        DialogHost = dialogHost;

        Style = MessageDialogStyle.WithNoneAndUserContent;
        Caption = new LazyLocalizationString(caption);

        // OK must stay at index 0, because the double-click handler runs Buttons[0]. The File...
        // button is inserted at index 1 for the same reason.
        Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), OnOk, true, false, true) { Dialog = this });
        Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), false, true) { Dialog = this });

        Results = new ResultListViewModel(availableOutputsCache);

        if(allowMultiSelection)
            Results.SelectionMode = ListSelectionMode.Toggle;
        else
            Results.ResultItemDoubleClicked += OnResultsResultItemDoubleClicked;

        Results.Rebuild(results);

        if(selectedResults != null)
        {
            // Results are matched by ResultID; a previously selected result that is missing from
            // the list is skipped.
            foreach(var result in selectedResults.ToArray().Reverse())
            {
                var item = Results.ResultItems.FirstOrDefault(x => x.Model.ResultID == result.ResultID);
                if(item != null)
                    item.IsSelected = true;
            }
        }

        if(allowSelectionFromFile)
        {
            SelectResultFromFileCommand = new RelayCommand(SelectResultFromFile);
            Buttons.Insert(1, new MessageDialogButtonViewModel("File...".Localize(), SelectResultFromFileCommand, false, false) { Dialog = this });
        }
    }

    private void OnResultsResultItemDoubleClicked(ResultListResultItemViewModel item)
    {
        // Runs OK only when its command allows it.
        if(Buttons[0].Command.CanExecute(null))
            Buttons[0].Command.Execute(null);
    }


    public ResultListViewModel Results { get; private set; }

    private void OnOk()
    {
        var results = Results.SelectedResultItems.Select(x => x.Model).ToList();
        SetResults(results);
    }

    private void SetResults(List<ResultDescription> results)
    {
        // Both lists are sorted by ResultID before comparing, so a change in order alone does not
        // count. For example, old [B, A] and new [A, B] with the same elements both become [A, B],
        // and no callback fires.
        var oldResults = _oldSelectedResults.OrderBy(x => x.ResultID).ToList();
        var newResults = results.OrderBy(x => x.ResultID).ToList();

        if(oldResults.SequenceEqual(newResults))
            return;

        _onSelectedResultsChanged?.Invoke(_oldSelectedResults, results);
    }
}
