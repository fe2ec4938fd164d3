/*
 * Types that describe selection changes in result views. ResultViewsEventArgs carries a source, an
 * event type and an untyped parameter. An extension method groups together the event types that
 * concern result selections. ResultViewUserSelectionState is a snapshot of what the user has
 * selected, fixed at construction. HasSelectionOfType maps each event type to whether the matching
 * part of that snapshot is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
  public class ResultViewsEventArgs : EventArgs
  {
    public ResultViewsEventArgs(object source, ResultViewsEventType type, object parameter)
    {
      Source = source;
      Parameter = parameter;
      Type = type;
    }

    public object Source { get; private set; }

    public ResultViewsEventType Type { get; private set; }

    public object Parameter { get; private set; }
  }

  public static class ResultViewsEventTypeExtensions
  {
    /// <summary>
    /// True for exactly these five types. Product, time, cursor, measurement point, run and graph
    /// events all return false.
    /// </summary>
    public static bool IsResultSelectionEvent(this ResultViewsEventType m)
    {
      return m is ResultViewsEventType.SelectedResultsChanged
                                   or ResultViewsEventType.SelectedSpectrumResultsChanged
                                   or ResultViewsEventType.SelectedDoubleResultsChanged
                                   or ResultViewsEventType.SingleSelectedDoubleResultChanged
                                   or ResultViewsEventType.SingleSelectedComplexResultChanged;
    }
  }

  public class ResultViewUserSelectionState
  {
    /// <summary>
    /// Every property is read-only after construction; a null value means that part of the
    /// selection is absent.
    /// </summary>
    public DateTimeRange? VisibleTimeRange { get; }

    public DateTime? CursorTime { get; }
    
    public GlobalMeasurementPointId? CursorMeasurementPoint { get; }

    public List<SlimProductDescription> Products { get; }

    public List<ResultDescription> Results { get; }

    public List<ResultDescription> SpectrumResults { get; }

    public List<ResultDescription> DoubleResults { get; }

    public ResultDescription SingleDoubleResult { get; }

    public ResultDescription SingleComplexResult { get; }

    public GlobalMeasurementPointId? CurrentMeasurementPoint { get; }

    public GlobalMeasurementPointId[] MeasurementPoints { get; }

    public Guid? SelectedRun { get; }

    public ResultGraph ResultGraph { get; }

    /// <summary>
    /// Each listed event type checks the matching property for null. Types without a case, such as
    /// any event tied to CursorMeasurementPoint, return false.
    /// </summary>
    public bool HasSelectionOfType(ResultViewsEventType selectionType)
    {
      switch (selectionType)
      {
        case ResultViewsEventType.VisibleTimeRangeChanged:
          return VisibleTimeRange != null;
        case ResultViewsEventType.CursorTimeChanged:
          return CursorTime != null;
        case ResultViewsEventType.SelectedProductsChanged:
          return Products != null;
        case ResultViewsEventType.SelectedResultsChanged:
          return Results != null;
        case ResultViewsEventType.SelectedSpectrumResultsChanged:
          return SpectrumResults != null;
        case ResultViewsEventType.SelectedDoubleResultsChanged:
          return DoubleResults != null;
        case ResultViewsEventType.SingleSelectedDoubleResultChanged:
          return SingleDoubleResult != null;
        case ResultViewsEventType.SingleSelectedComplexResultChanged:
          return SingleComplexResult != null;
        case ResultViewsEventType.CurrentMeasurementPointChanged:
          return CurrentMeasurementPoint != null;
          case ResultViewsEventType.SelectedMeasurementPointsChanged:
          // Unlike the other cases this one also requires at least one measurement point, so an
          // empty array reports no selection.
          return MeasurementPoints != null && MeasurementPoints.Any();
        case ResultViewsEventType.SelectedRunChanged:
          return SelectedRun != null;
        case ResultViewsEventType.ResultGraphChanged:
          return ResultGraph != null;
        default:
          return false;
      }
    }

    /// <summary>
    /// Each ResultsSelection is unpacked into its Results list or its single Result, and a null
    /// selection leaves the matching property null. The products list and the measurement point
    /// array are stored as the caller's own references, so later changes to them appear in this
    /// state.
    /// </summary>
    public ResultViewUserSelectionState(DateTimeRange? visibleTimeRange, DateTime? cursorTime,GlobalMeasurementPointId? cursorMeasurementPoint, List<SlimProductDescription> selectedProducts, ResultsSelection selectedResults, ResultsSelection selectedSpectrumResults, ResultsSelection selectedDoubleResults, ResultsSelection singleSelectedDoubleResult, ResultsSelection singleSelectedComplexResult, GlobalMeasurementPointId? currentMeasurementPoint, GlobalMeasurementPointId[] measurementPoints, Guid? selectedRun, ResultGraph resultGraph)
    {
      VisibleTimeRange = visibleTimeRange;
      CursorTime = cursorTime;
      CursorMeasurementPoint = cursorMeasurementPoint;
      Products = selectedProducts;
      Results = selectedResults?.Results;
      SpectrumResults = selectedSpectrumResults?.Results;
      DoubleResults = selectedDoubleResults?.Results;
      SingleDoubleResult = singleSelectedDoubleResult?.Result;
      SingleComplexResult = singleSelectedComplexResult?.Result;
      CurrentMeasurementPoint = currentMeasurementPoint;
      MeasurementPoints = measurementPoints;
      SelectedRun = selectedRun;
      // The graph carried by selectedResults wins. The separate resultGraph argument is used only
      // when selectedResults is null or has no graph.
      ResultGraph = selectedResults?.ResultGraph ?? resultGraph;
    }
  }
}
