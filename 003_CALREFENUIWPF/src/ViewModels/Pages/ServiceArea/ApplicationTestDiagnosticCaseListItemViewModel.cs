/*
 * Shows the results of an application test case. The constructor marks the item as a test. Update
 * copies the estimated byte count and the collection time in milliseconds from the model.
 */
using CALREFEN.Interface;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea;

public class ApplicationTestDiagnosticCaseListItemViewModel : DiagnosticCaseListItemViewModel
{
    private long _estimatedBytes;
    private long _collectTimeMs;

    public ApplicationTestDiagnosticCaseListItemViewModel(ApplicationTestDiagnosticCase model) : base(model)
    {
        IsTest = true;
    }

    public long EstimatedBytes
    {
        get => _estimatedBytes;
        set
        {
            if (value == _estimatedBytes)
            {
                return;
            }

            _estimatedBytes = value;
            OnPropertyChanged();
        }
    }

    public long CollectTimeMs
    {
        get => _collectTimeMs;
        set
        {
            if (value == _collectTimeMs)
            {
                return;
            }

            _collectTimeMs = value;
            OnPropertyChanged();
        }
    }

    public override void Update(DiagnosticCase model)
    {
        base.Update(model);

        var mm = (ApplicationTestDiagnosticCase)model;

        // A null value in the model becomes 0 for both properties, so "not reported" and a real
        // zero look the same in the view.
        EstimatedBytes = mm.EstimatedBytes ?? 0;
        CollectTimeMs = mm.CollectTimeMs ?? 0;
    }
}
