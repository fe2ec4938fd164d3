/*
 * Kinds of result-view events, numbered from 0 to 15 in declaration order. The enum is not a flags
 * enum, so one value names one kind. A combined change therefore needs its own member, as the last
 * one shows.
 */
namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public enum ResultViewsEventType
    {
        DataSourceChanged,
        Reload,
        ViewItemsSelectionChanged,
        VisibleTimeRangeChanged,
        CursorTimeChanged,
        SelectedProductsChanged,
        SelectedResultsChanged,
        SelectedSpectrumResultsChanged,
        SelectedDoubleResultsChanged,
        SingleSelectedDoubleResultChanged,
        SingleSelectedComplexResultChanged,
        CurrentMeasurementPointChanged,
        SelectedMeasurementPointsChanged,
        SelectedRunChanged,
        ResultGraphChanged,
        /// <summary>
        /// Appending here keeps the numbers of the earlier members unchanged; inserting a member
        /// would shift them.
        /// </summary>
        CurrentAndSelectedMeasurementPointsChanged
    }
}
