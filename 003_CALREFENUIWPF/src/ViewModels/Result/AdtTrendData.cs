/*
 * Holds one result's trend samples for a chart and reduces them to a list of points to draw.
 * Callers add samples with AddElement and drop old ones from the front with RemoveFirstElement or
 * TrimElementsToCount. Both keep LoadCount and the five limit-range deques in step, and both bump
 * counters that UpdateResampledPoints later reads so it only redoes the changed ends of
 * ResampledElements instead of rebuilding the list. Resampling groups samples into buckets of a
 * given X width and emits Ref, Min, Max or MinMax points; UpdateMinMaxAndResampledIndexRange then
 * picks the visible slice of those points and its value range. IndexOf and GreaterOrEqual
 * binary-search by Timestamp, so they rely on samples being added in time order.
 */
using System;
using System.Linq;
using System.Windows;
using Callania.Rendering.Wpf.Util;
using CALREFEN.Collections;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Math.Calculation;

namespace CALREFEN.UI.WPF.ViewModels.Result;

internal class AdtTrendData
{
    #region Public Enums

    /// <summary>
    /// Ref marks a bucket boundary taken from a real sample, Min and Max are the extreme samples
    /// inside a bucket, and MinMax is used when one sample is both.
    /// </summary>
    public enum ResampledElementType
    {
        Ref,
        Min,
        Max,
        MinMax
    }

    /// <summary>
    /// Levels only rise, from Ok to Unsafe to Invalid, through UpdateInvalidOrUnsafeLevel;
    /// Undefined is an alias of Ok, so the two compare equal.
    /// </summary>
    public enum ResampledElementInvalidOrUnsafeLevel
    {
        Ok,
        Unsafe,
        Invalid,
        Undefined = Ok
    }

    #endregion Public Enums

    #region Public Classes

    /// <summary>
    /// Immutable copy of the fields the chart needs from a DoubleTrendElement; Nominal becomes NaN
    /// when the source has no evaluation data.
    /// </summary>
    public class Element
    {
        #region Public Constructors

        public Element(DoubleTrendElement element)
        {
            Value = element.Data;
            Timestamp = element.Timestamp;
            Tolerance = element.Tolerance;
            ResultFlags = element.ResultFlags;
            Nominal = element.EvaluationData?.NominalValue ?? double.NaN;
            Label = element.Label;
            PositionMm = element.PositionMm;
        }

        #endregion Public Constructors

        #region Public Properties

        public double Value { get; }
        public DateTime Timestamp { get; }
        public ToleranceLevel Tolerance { get; }
        public ResultFlags ResultFlags { get; }
        public double Nominal { get; }
        public string Label { get; }
        public double PositionMm { get; }

        #endregion Public Properties
    }

    /// <summary>
    /// One drawn point: X is its position from the caller's mapping function and ElementIndex is
    /// its position in Elements, which UpdateResampledPoints shifts down when samples leave the
    /// front.
    /// </summary>
    public class ResampledElement
    {
        #region Public Constructors

        public ResampledElement(Element element, ResampledElementType type, bool loadGapBefore, float x, int elementIndex)
        {
            Element = element;
            Type = type;
            LoadGapBefore = loadGapBefore;
            X = x;
            ElementIndex = elementIndex;
        }

        #endregion Public Constructors

        #region Public Properties

        public Element Element { get; set; }
        public ResampledElementType Type { get; set; }
        /// <summary>
        /// True when the first label change of a bucket falls in the X interval that ends at this
        /// point, so the line can be broken there.
        /// </summary>
        public bool LoadGapBefore { get; set; }
        public ResampledElementInvalidOrUnsafeLevel InvalidOrUnsafeLevel { get; set; }
        public float X { get; set; }
        public int ElementIndex { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Folds one sample's status into this point without ever lowering it: a NaN value or an
        /// Invalid flag gives Invalid, and an Unsafe flag gives Unsafe. Example: an Unsafe sample
        /// followed by an Invalid one gives Invalid, while Invalid followed by Unsafe stays
        /// Invalid.
        /// </summary>
        public void UpdateInvalidOrUnsafeLevel(Element element)
        {
            if (InvalidOrUnsafeLevel == ResampledElementInvalidOrUnsafeLevel.Invalid)
            {
                return;
            }

            if (double.IsNaN(element.Value) || element.ResultFlags.HasFlag(ResultFlags.Invalid))
            {
                InvalidOrUnsafeLevel = ResampledElementInvalidOrUnsafeLevel.Invalid;
                return;
            }

            // Once the level is Unsafe, only the Invalid check above can still change it.
            if (InvalidOrUnsafeLevel == ResampledElementInvalidOrUnsafeLevel.Unsafe)
            {
                return;
            }

            if (element.ResultFlags.HasFlag(ResultFlags.Unsafe))
            {
                InvalidOrUnsafeLevel = ResampledElementInvalidOrUnsafeLevel.Unsafe;
            }
        }

        #endregion Public Methods
    }

    #endregion Public Classes

    #region Public Properties

    public bool IsVisible { get; set; } = true;

    public Deque<Element> Elements { get; } = new ();

    /// <summary>
    /// Each limit deque stores every run of equal limit values as a pair of entries, holding the
    /// run's first and last sample. Example: limits 5, 5, 7 on samples A, B, C give (A,5), (B,5),
    /// (C,7), (C,7).
    /// </summary>
    public Deque<Tuple<Element, double>> NominalRanges { get; } = new ();

    public Deque<Tuple<Element, double>> UpperErrorRanges { get; } = new ();

    public Deque<Tuple<Element, double>> LowerErrorRanges { get; } = new ();

    public Deque<Tuple<Element, double>> UpperWarningRanges { get; } = new ();

    public Deque<Tuple<Element, double>> LowerWarningRanges { get; } = new ();

    public Deque<ResampledElement> ResampledElements { get; } = new ();

    public Guid ResultId { get; }

    public bool IsPlaceHolder { get; set; }

    /// <summary>
    /// Number of runs of consecutive samples that share one Label. Example: labels a, a, b, a give
    /// 3.
    /// </summary>
    public int LoadCount { get; private set; }

    /// <summary>
    /// True after construction and after Clear, which forces the next UpdateResampledPoints to
    /// rebuild all points.
    /// </summary>
    public bool Cleared { get; set; } = true;

    /// <summary>
    /// True if any run in any limit deque has a real value; NaN runs stand for samples without that
    /// limit.
    /// </summary>
    public bool HasLimits => 
        NominalRanges.Any(x => !double.IsNaN(x.Item2))
        || UpperErrorRanges.Any(x => !double.IsNaN(x.Item2))
        || LowerErrorRanges.Any(x => !double.IsNaN(x.Item2))
        || UpperWarningRanges.Any(x => !double.IsNaN(x.Item2))
        || LowerWarningRanges.Any(x => !double.IsNaN(x.Item2));

    #region Standalone Processing Temp Properties

    /// <summary>
    /// UpdateResampledPoints reads and resets these counters: samples covered at the last
    /// resampling, samples added since, and samples removed since. RemoveCount instead counts every
    /// removal since Clear, and the last two properties are outputs of
    /// UpdateMinMaxAndResampledIndexRange.
    /// </summary>
    public int NumElementsResampled { get; set; }
    public int NumElementsAdded { get; set; }
    public int NumElementsRemoved { get; set; }
    public long RemoveCount { get; set; }
    public DoubleRange MinMax { get; set; }
    public IndexRange ResampledIndexRange { get; set; }

    #endregion Standalone Processing Temp Properties

    #endregion Public Properties

    #region Constructors

    public AdtTrendData(Guid resultId)
    {
        ResultId = resultId;
    }

    #endregion Constructors

    #region Public Methods

    public void AddElement(DoubleTrendElement element)
    {
        AddElement(new Element(element), element.EvaluationData);
    }

    /// <summary>
    /// A placeholder is cleared first so its NaN sample never mixes with real ones; Clear also sets
    /// Cleared, so the next resampling is a full one.
    /// </summary>
    public void AddElement(Element element, NumericalEvaluationDescription evalDesc)
    {
        if (IsPlaceHolder)
        {
            Clear();
        }

        // A label that differs from the last sample's label starts a new load.
        if (Elements.Count == 0 || element.Label != Elements[^1].Label)
        {
            ++LoadCount;
        }

        Elements.AddToBack(element);
        ++NumElementsAdded;

        // A null evaluation description gives NaN limits, which still form runs.
        AddToLimitRanges(UpperErrorRanges, element, evalDesc?.MaxErrorValue);
        AddToLimitRanges(LowerErrorRanges, element, evalDesc?.MinErrorValue);
        AddToLimitRanges(UpperWarningRanges, element, evalDesc?.MaxWarningValue);
        AddToLimitRanges(LowerWarningRanges, element, evalDesc?.MinWarningValue);
        AddToLimitRanges(NominalRanges, element, evalDesc?.NominalValue);
    }

    /// <summary>
    /// Drops the oldest sample and updates loads and limit runs. Example: with labels a, b, b,
    /// removing a leaves b at the front, so LoadCount falls from 2 to 1.
    /// </summary>
    public void RemoveFirstElement()
    {
        var oldFirstElement = Elements[0];

        Elements.RemoveFromFront();
        ++NumElementsRemoved;
        ++RemoveCount;

        if (Elements.Count == 0 || oldFirstElement.Label != Elements[0].Label)
        {
            --LoadCount;
        }

        var newFirstElement = Elements[0];
        RemoveFromLimitRanges(UpperErrorRanges, oldFirstElement, newFirstElement);
        RemoveFromLimitRanges(LowerErrorRanges, oldFirstElement, newFirstElement);
        RemoveFromLimitRanges(UpperWarningRanges, oldFirstElement, newFirstElement);
        RemoveFromLimitRanges(LowerWarningRanges, oldFirstElement, newFirstElement);
        RemoveFromLimitRanges(NominalRanges, oldFirstElement, newFirstElement);
    }

    /// <summary>
    /// Picks the slice of resampled points to draw for the span from 0 to xEnd and the finite value
    /// range inside it. One point left of 0 and one right of xEnd are kept, so lines into and out
    /// of the view can be drawn.
    /// </summary>
    public void UpdateMinMaxAndResampledIndexRange(double xEnd)
    {
        var min = double.NaN;
        var max = double.NaN;
        MinMax = new DoubleRange(min, max);

        // Determine start iteration index
        var resampledStartIndex = 0;
        // Advance while the next point is still left of 0, so the start ends on the last point
        // before the view.
        while (ResampledElements.Count > resampledStartIndex + 1 &&
               ResampledElements[resampledStartIndex + 1].X < 0)
        {
            resampledStartIndex++;
        }

        // Determine end iteration index
        var resampledEndIndex = ResampledElements.Count;
        // Shrink while the second-to-last point is already past xEnd; this keeps one point beyond
        // xEnd and leaves at least one point. Example: X values -5, 2, 8, 15, 20 with xEnd 10 give
        // start 0 and end 4, covering -5 to 15.
        while (resampledEndIndex - 1 > resampledStartIndex && ResampledElements[resampledEndIndex - 2].X > xEnd)
        {
            resampledEndIndex--;
        }

        ResampledIndexRange = new IndexRange(resampledStartIndex, resampledEndIndex);
        // When range is empty stop immediately
        if (ResampledIndexRange.IsEmpty)
        {
            return;
        }

        for (var resampledIndex = resampledStartIndex; resampledIndex < resampledEndIndex; ++resampledIndex)
        {
            var value = ResampledElements[resampledIndex].Element.Value;

            // The negated comparison also holds while min is still NaN, so the first finite value
            // seeds it; NaN and infinite values never enter the range, and if none are finite
            // MinMax stays NaN to NaN.
            if (!double.IsNaN(value) && !double.IsInfinity(value) && !(value >= min))
            {
                min = value;
            }

            if (!double.IsNaN(value) && !double.IsInfinity(value) && !(value <= max))
            {
                max = value;
            }
        }

        MinMax = new DoubleRange(min, max);
    }

    public void TrimElementsToCount(int maxElementCount)
    {
        while (Elements.Count > maxElementCount)
        {
            RemoveFirstElement();
        }
    }

    /// <summary>
    /// Binary-searches by Timestamp; if the search lands on a different sample with the same
    /// timestamp, or finds nothing, it falls back to Elements.IndexOf, so samples with duplicate
    /// timestamps are still found by reference.
    /// </summary>
    public int IndexOf(Element element)
    {
        var timestamp = element.Timestamp;
        var l = 0;
        var r = Elements.Count - 1;
        while (l <= r)
        {
            var i = l + ((r - l) >> 1);
            var t = Elements[i].Timestamp.CompareTo(timestamp);
            if (t == 0)
            {
                if (!ReferenceEquals(Elements[i], element))
                {
                    break;
                }

                return i;
            }

            if (t < 0)
            {
                l = i + 1;
            }
            else
            {
                r = i - 1;
            }
        }

        return Elements.IndexOf(element);
    }

    /// <summary>
    /// Returns the sample at the timestamp, or else the first sample after it; returns null when
    /// every sample is earlier or there are none, and the first sample when every sample is later.
    /// Example: with timestamps 10, 20, 30, a search for 25 ends with l 2 and r 1 and returns 30,
    /// 35 gives null, and 5 gives 10.
    /// </summary>
    public Element GreaterOrEqual(DateTime timestamp)
    {
        var l = 0;
        var r = Elements.Count - 1;
        while (l <= r)
        {
            var i = l + ((r - l) >> 1);
            var t = Elements[i].Timestamp.CompareTo(timestamp);
            switch (t)
            {
                case 0:
                    return Elements[i];

                case < 0:
                    l = i + 1;
                    break;
                default:
                    r = i - 1;
                    break;
            }
        }

        if (r >= 0)
        {
            // After the loop l equals r + 1, so Max picks l, the first sample later than the
            // timestamp.
            return l <= Elements.Count - 1 ? Elements[System.Math.Max(l, r)] : null;
        }

        return Elements.FirstOrDefault();
    }

    /// <summary>
    /// Resets samples, loads and limit runs but leaves ResampledElements in place; Cleared makes
    /// the next UpdateResampledPoints discard them.
    /// </summary>
    public void Clear()
    {
        Elements.Clear();
        LoadCount = 0;
        IsPlaceHolder = false;
        UpperErrorRanges.Clear();
        LowerErrorRanges.Clear();
        UpperWarningRanges.Clear();
        LowerWarningRanges.Clear();
        NominalRanges.Clear();
        RemoveCount = 0;
        Cleared = true;
    }

    /// <summary>
    /// Brings ResampledElements in line with Elements after adds and removals. Removals are handled
    /// by rebuilding the head up to the first surviving Ref, and additions by rebuilding the tail
    /// from the Ref that starts the last bucket.
    /// </summary>
    public void UpdateResampledPoints(bool fullResamplingRequired, float sampleWidth, Func<AdtTrendData, Element, int, float> xMappingFunc, bool showGapsBetweenLoads, bool showInvalidOrUnsafeMarkers)
    {
        // Everything is rebuilt when asked, after Clear, or when at least as many samples left as
        // had been resampled, because then no old point can be reused; the whole deque is then
        // treated as newly added.
        if (fullResamplingRequired || Cleared || NumElementsResampled <= NumElementsRemoved)
        {
            NumElementsRemoved = 0;
            NumElementsAdded = Elements.Count;
            Cleared = false;
            ResampledElements.Clear();
        }

        NumElementsResampled = Elements.Count;

        // Update X Ref-positions
        foreach (var r in ResampledElements)
        {
            // ElementIndex shifts down by the number removed, and X is recomputed because the
            // mapping is called with the new index.
            r.ElementIndex -= NumElementsRemoved;
            r.X = xMappingFunc(this, r.Element, r.ElementIndex);
        }

        // Remove no longer needed ResampledElements at beginning
        if (NumElementsRemoved > 0)
        {
            NumElementsRemoved = 0;

            // Discard Min, Max and MinMax points, and Refs whose sample is gone, up to the first
            // Ref of a surviving sample.
            while (ResampledElements.First().Type != ResampledElementType.Ref ||
                   ResampledElements.First().ElementIndex < 0)
            {
                ResampledElements.RemoveFromFront();
            }

            // That Ref is removed as well, but its element index is kept: resampling up to that
            // index recreates it as a closing Ref, because the sample at lastIndex always closes a
            // bucket.
            var refIndex = ResampledElements.RemoveFromFront().ElementIndex;
            var firstElement = Elements[0];
            // The new first sample becomes the head Ref at resampled index 0.
            var resampledElement = new ResampledElement(firstElement, ResampledElementType.Ref, false, xMappingFunc(this, firstElement, 0), 0);
            resampledElement.UpdateInvalidOrUnsafeLevel(firstElement);
            ResampledElements.AddToFront(resampledElement);

            UpdateResampledPoints(sampleWidth, xMappingFunc, showGapsBetweenLoads, showInvalidOrUnsafeMarkers, resampledElement, 0, refIndex);
        }

        // Remove no longer needed ResampledElements at end and add new ones
        if (NumElementsAdded > 0)
        {
            NumElementsAdded = 0;
            ResampledElement refResampled = null;

            if (ResampledElements.Any())
            {
                // The last point is the closing Ref of a bucket that was cut short by what was
                // then the last sample. Dropping it, and the points back to the previous Ref, lets
                // the new samples join that bucket.
                ResampledElements.RemoveFromBack();

                if (ResampledElements.Any())
                {
                    while (ResampledElements.Last().Type != ResampledElementType.Ref)
                    {
                        ResampledElements.RemoveFromBack();
                    }

                    refResampled = ResampledElements.Last();
                    // The level is reset and rebuilt from this point's own sample only, because
                    // the samples after it are scanned again.
                    refResampled.InvalidOrUnsafeLevel = ResampledElementInvalidOrUnsafeLevel.Ok;
                    refResampled.UpdateInvalidOrUnsafeLevel(refResampled.Element);
                }
            }

            if (!ResampledElements.Any())
            {
                // With no points left, resampling starts from the first sample; a placeholder's
                // NaN sample is not marked Invalid.
                var lastElement = Elements[0];
                refResampled = new ResampledElement(lastElement, ResampledElementType.Ref, false, xMappingFunc(this, lastElement, 0), 0);
                if (!IsPlaceHolder)
                {
                    refResampled.UpdateInvalidOrUnsafeLevel(lastElement);
                }

                ResampledElements.AddToBack(refResampled);
            }

            var lastIndex = Elements.Count - 1;
            UpdateResampledPoints(sampleWidth, xMappingFunc, showGapsBetweenLoads, showInvalidOrUnsafeMarkers, refResampled, ResampledElements.Count - 1, lastIndex);
        }
    }

    /// <summary>
    /// Walks the samples after refResampled's sample up to lastIndex and inserts points after
    /// resampled index refIndex. Samples less than sampleWidth to the right of the current Ref go
    /// into a bucket that tracks its lowest and highest value; the first sample at or past that
    /// width, or the sample at lastIndex, closes the bucket and becomes the next Ref. Example: with
    /// sampleWidth 3, a Ref at X 0 and samples at X 1, 2, 4 with values 5, 1, 3, the result is Max
    /// at 1, Min at 2 and Ref at 4.
    /// </summary>
    private void UpdateResampledPoints(float sampleWidth, Func<AdtTrendData, Element, int, float> xMappingFunc, bool showGapsBetweenLoads, bool showInvalidOrUnsafeMarkers, ResampledElement refResampled, int refIndex, int lastIndex)
    {
        var resampledIndex = refIndex + 1;
        var refElementIndex = IndexOf(refResampled.Element);
        var label = Elements[refElementIndex].Label;
        var refX = refResampled.X;
        // -10000000000 is the sentinel meaning no label change in the current bucket.
        var gapBeforeX = -10000000000f;
        // Infinite Y marks an empty bucket, so the first sample is always taken, even one with a
        // NaN value.
        var min = new Point(-10000000000, double.PositiveInfinity);
        var minElementIndex = -1;
        var minElement = (Element)null;
        var max = new Point(-10000000000, double.NegativeInfinity);
        var maxElementIndex = -1;
        var maxElement = (Element)null;

        for (var elementIndex = refElementIndex + 1; elementIndex <= lastIndex; ++elementIndex)
        {
            var element = Elements[elementIndex];
            var value = element.Value;
            var x = xMappingFunc(this, element, elementIndex);

            // Only the first label change within a bucket is recorded.
            if (showGapsBetweenLoads && label != element.Label)
            {
                if (gapBeforeX == -10000000000)
                {
                    gapBeforeX = x;
                }

                label = element.Label;
            }

            if (x - refX < sampleWidth && elementIndex != lastIndex)
            {
                if (value < min.Y || double.IsPositiveInfinity(min.Y))
                {
                    min = new Point(x, value);
                    minElementIndex = elementIndex;
                    minElement = element;
                }

                if (value > max.Y || double.IsNegativeInfinity(max.Y))
                {
                    max = new Point(x, value);
                    maxElementIndex = elementIndex;
                    maxElement = element;
                }
            }
            else
            {
                if (minElement != null)
                {
                    // A sample that is both lowest and highest gives a single MinMax point;
                    // otherwise Min and Max are emitted in X order, and each point gets
                    // LoadGapBefore when gapBeforeX falls in the X interval that ends at it.
                    if (minElement == maxElement)
                    {
                        ResampledElements.Insert(resampledIndex++, new ResampledElement(minElement, ResampledElementType.MinMax, gapBeforeX != -10000000000 && gapBeforeX <= min.X, (float)min.X, minElementIndex));
                        ResampledElements.Insert(resampledIndex++, new ResampledElement(element, ResampledElementType.Ref, gapBeforeX != -10000000000 && gapBeforeX > min.X && gapBeforeX <= x, x, elementIndex));
                    }
                    else if (min.X < max.X)
                    {
                        ResampledElements.Insert(resampledIndex++, new ResampledElement(minElement, ResampledElementType.Min, gapBeforeX != -10000000000 && gapBeforeX <= min.X, (float)min.X, minElementIndex));
                        ResampledElements.Insert(resampledIndex++, new ResampledElement(maxElement, ResampledElementType.Max, gapBeforeX != -10000000000 && gapBeforeX > min.X && gapBeforeX <= max.X, (float)max.X, maxElementIndex));
                        ResampledElements.Insert(resampledIndex++, new ResampledElement(element, ResampledElementType.Ref, gapBeforeX != -10000000000 && gapBeforeX > max.X && gapBeforeX <= x, x, elementIndex));
                    }
                    else
                    {
                        ResampledElements.Insert(resampledIndex++, new ResampledElement(maxElement, ResampledElementType.Max, gapBeforeX != -10000000000 && gapBeforeX <= max.X, (float)max.X, maxElementIndex));
                        ResampledElements.Insert(resampledIndex++, new ResampledElement(minElement, ResampledElementType.Min, gapBeforeX != -10000000000 && gapBeforeX > max.X && gapBeforeX <= min.X, (float)min.X, minElementIndex));
                        ResampledElements.Insert(resampledIndex++, new ResampledElement(element, ResampledElementType.Ref, gapBeforeX != -10000000000 && gapBeforeX > min.X && gapBeforeX <= x, x, elementIndex));
                    }
                }
                else
                {
                    ResampledElements.Insert(resampledIndex++, new ResampledElement(element, ResampledElementType.Ref, gapBeforeX != -10000000000 && gapBeforeX <= x, x, elementIndex));
                }

                // Each sample of the closed bucket marks the first point, counting from the
                // previous Ref, whose X is greater than its own, or the new Ref if none is.
                if (showInvalidOrUnsafeMarkers && !IsPlaceHolder)
                {
                    var resampledInvalidIndex = refResampled.ElementIndex + 1;
                    var w = refIndex;

                    for (; resampledInvalidIndex <= elementIndex; resampledInvalidIndex++)
                    {
                        var e = Elements[resampledInvalidIndex];
                        var p = xMappingFunc(this, e, resampledInvalidIndex);

                        for (; w < resampledIndex - 1 && p >= ResampledElements[w].X; w++)
                        {
                        }

                        ResampledElements[w].UpdateInvalidOrUnsafeLevel(e);
                    }
                }

                // The new Ref starts the next bucket, and the gap and the extremes are reset.
                refIndex = resampledIndex - 1;
                refResampled = ResampledElements.Last();

                refX = x;
                gapBeforeX = -10000000000f;
                min = new Point(-10000000000, double.PositiveInfinity);
                minElement = null;
                max = new Point(-10000000000, double.NegativeInfinity);
                maxElement = null;
            }
        }
    }

    /// <summary>
    /// Smallest X step between neighbouring points in the visible slice; with fewer than two points
    /// the given one-sample distance is returned.
    /// </summary>
    public float GetMinimumXDistanceOfResampled(float oneElementDistance)
    {
        if (ResampledIndexRange.Count < 2)
        {
            return oneElementDistance;
        }

        var minimumDistance = float.PositiveInfinity;
        for (var i = ResampledIndexRange.FromIndex + 1; i < ResampledIndexRange.ToIndex; ++i)
        {
            var distance = ResampledElements[i].X - ResampledElements[i - 1].X;

            if (distance < minimumDistance)
            {
                minimumDistance = distance;
            }
        }

        return minimumDistance;
    }

    /// <summary>
    /// Copies samples, limit runs and visibility only; the copy starts with no resampled points and
    /// with Cleared set, so its first resampling is full. Element objects are shared between both,
    /// and they have no setters.
    /// </summary>
    public AdtTrendData GetCopyForFreeze()
    {
        var freeze = new AdtTrendData(ResultId){ IsVisible = IsVisible };
        freeze.Elements.InsertRange(0, Elements);
        freeze.NominalRanges.InsertRange(0, NominalRanges);
        freeze.UpperErrorRanges.InsertRange(0, UpperErrorRanges);
        freeze.LowerErrorRanges.InsertRange(0, LowerErrorRanges);
        freeze.UpperWarningRanges.InsertRange(0, UpperWarningRanges);
        freeze.LowerWarningRanges.InsertRange(0, LowerWarningRanges);

        return freeze;
    }

    /// <summary>
    /// Only an empty series that is not already a placeholder gets one: a NaN sample carrying the
    /// evaluation description, so limit runs exist before real data arrives. The next AddElement
    /// clears it.
    /// </summary>
    public void MakePlaceholder(NumericalEvaluationDescription nes)
    {
        if (IsPlaceHolder || Elements.Any())
        {
            return;
        }

        var element = new DoubleTrendElement
        {
            Data = double.NaN,
            EvaluationData = nes,
            Label = null,
            Timestamp = CalrefenDateTime.UtcNow,
            Tolerance = ToleranceLevel.Undefined
        };

        AddElement(element);
        IsPlaceHolder = true;
    }

    /// <summary>
    /// Unlike ==, this treats two NaN values as equal, so consecutive missing limits stay in one
    /// run.
    /// </summary>
    public static bool DoubleEqualsWithNaN(double l, double r) => l == r || double.IsNaN(l) && double.IsNaN(r);

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// A changed limit opens a new run with two copies of the entry, its start and its end; an
    /// unchanged limit only moves the run's end to this sample.
    /// </summary>
    private static void AddToLimitRanges(Deque<Tuple<Element, double>> limitRanges, Element element, double? limit)
    {
        var range = new Tuple<Element, double>(element, limit ?? double.NaN);

        if (limitRanges.Count == 0 || !DoubleEqualsWithNaN(limitRanges.Last().Item2, range.Item2))
        {
            limitRanges.AddToBack(range);
            limitRanges.AddToBack(range);
            return;
        }

        limitRanges[limitRanges.Count - 1] = range;
    }

    /// <summary>
    /// If the front run ends at the removed sample, that run held only that sample and both of its
    /// entries go; otherwise the run's start moves to the new first sample.
    /// </summary>
    private static void RemoveFromLimitRanges(Deque<Tuple<Element, double>> limitRanges, Element element, Element newFirstElement)
    {
        if (ReferenceEquals(limitRanges[1].Item1, element))
        {
            limitRanges.RemoveFromFront();
            limitRanges.RemoveFromFront();
            return;
        }

        limitRanges[0] = new Tuple<Element, double>(newFirstElement, limitRanges[0].Item2);
    }

    #endregion Private Methods
}
