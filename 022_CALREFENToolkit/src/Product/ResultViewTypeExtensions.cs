/*
 * Answers capability questions about a ResultViewType through a set of switch tables. The tables
 * cover which result types and source types a view accepts, how many results it takes, which
 * settings object it starts with, and whether the user interface offers it. The switches are
 * independent of one another. Any ResultViewType value that a switch does not list falls to its
 * default branch and throws an ApplicationException, so a new view type must be added to each
 * switch it can reach. Only SupportsResultSelection is derived from another method. The three
 * support checks read the live and historical lists on UserInterface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    public static class ResultViewTypeExtensions
    {
        /// <summary>
        /// Tests whether a single ResultType can be shown by the view. The listed types mirror
        /// GetSupportedResultTypes for most views, but MetaInfo is handled by exclusion instead of
        /// by a list.
        /// </summary>
        public static bool IsMatching(this ResultViewType resultViewType, ResultType resultType)
        {
            switch (resultViewType)
            {
                case ResultViewType.Spectrum:
                    return resultType == ResultType.Spectrum1D || resultType == ResultType.Spectrum2D;
                case ResultViewType.Text:
                    return resultType == ResultType.String;
                case ResultViewType.MetaInfo:
                    // Any type other than None matches, so String is accepted here even though
                    // GetSupportedResultTypes for MetaInfo lists only the two spectrum types,
                    // Double and SetOfVectors.
                    return resultType != ResultType.None;
                case ResultViewType.Mapped:
                    return resultType == ResultType.Double;
                case ResultViewType.Value:
                case ResultViewType.Table:
                case ResultViewType.CrossSection:
                case ResultViewType.XY:
                case ResultViewType.Trend:
                case ResultViewType.ClusteredTrend:
                case ResultViewType.StatisticsTable:
                case ResultViewType.PlateList:
                case ResultViewType.BarCrossSection:
                case ResultViewType.LoadResultTable:
                case ResultViewType.MultiTrend:
                    return resultType == ResultType.Double;
                case ResultViewType.Polar:
                    return resultType == ResultType.SetOfVectors;
                // The selector and status views never match any result type, which is consistent
                // with their empty lists and zero result counts below.
                case ResultViewType.TimeRangeSelector:
                case ResultViewType.ResultSelector:
                case ResultViewType.ProductSelector:
                case ResultViewType.Status:
                    return false;
                default:
                    throw new ApplicationException($"Unsupported result view type {resultViewType}");
            }
        }

        /// <summary>
        /// Returns a new list on each call, so callers can modify it without affecting other
        /// callers.
        /// </summary>
        public static List<ResultSourceType> GetSupportedResultSourceTypes(this ResultViewType resultViewType)
        {
            switch (resultViewType)
            {
                case ResultViewType.Value:
                case ResultViewType.Spectrum:
                case ResultViewType.Text:
                case ResultViewType.XY:
                case ResultViewType.Trend:
                case ResultViewType.MultiTrend:
                    // These views additionally accept Annotation as a source, on top of Result and
                    // ComputedResult.
                    return new List<ResultSourceType> { ResultSourceType.Result, ResultSourceType.ComputedResult, ResultSourceType.Annotation };
                case ResultViewType.Mapped:
                case ResultViewType.Table:
                case ResultViewType.CrossSection:
                case ResultViewType.Polar:
                case ResultViewType.ClusteredTrend:
                case ResultViewType.StatisticsTable:
                case ResultViewType.PlateList:
                case ResultViewType.BarCrossSection:
                case ResultViewType.LoadResultTable:
                case ResultViewType.MetaInfo:
                    return new List<ResultSourceType> { ResultSourceType.Result, ResultSourceType.ComputedResult };
                case ResultViewType.TimeRangeSelector:
                case ResultViewType.ResultSelector:
                case ResultViewType.ProductSelector:
                case ResultViewType.Status:
                    // An empty list, not an exception, for views that take no result sources.
                    return new List<ResultSourceType>();
                default:
                    throw new ApplicationException($"Unsupported result view type {resultViewType}");
            }
        }

        /// <summary>
        /// Lists the accepted result types as a fresh list. For example, Spectrum gives Spectrum1D
        /// and Spectrum2D, and Text gives only String.
        /// </summary>
        public static List<ResultType> GetSupportedResultTypes(this ResultViewType resultViewType)
        {
            switch (resultViewType)
            {
                case ResultViewType.Spectrum:
                    return new List<ResultType> { ResultType.Spectrum1D, ResultType.Spectrum2D };
                case ResultViewType.MetaInfo:
                    return new List<ResultType> { ResultType.Spectrum1D, ResultType.Spectrum2D, ResultType.Double, ResultType.SetOfVectors };
                case ResultViewType.Mapped:
                    return new List<ResultType> { ResultType.Double };
                case ResultViewType.Value:
                case ResultViewType.Table:
                case ResultViewType.CrossSection:
                case ResultViewType.XY:
                case ResultViewType.Trend:
                case ResultViewType.ClusteredTrend:
                case ResultViewType.StatisticsTable:
                case ResultViewType.PlateList:
                case ResultViewType.BarCrossSection:
                case ResultViewType.LoadResultTable:
                case ResultViewType.MultiTrend:
                    return new List<ResultType> { ResultType.Double };
                case ResultViewType.Text:
                    return new List<ResultType> { ResultType.String };
                case ResultViewType.Polar:
                    return new List<ResultType> { ResultType.SetOfVectors };
                case ResultViewType.TimeRangeSelector:
                case ResultViewType.ResultSelector:
                case ResultViewType.ProductSelector:
                case ResultViewType.Status:
                    return new List<ResultType>();
                default:
                    throw new ApplicationException($"Unsupported result view type {resultViewType}");
            }
        }

        /// <summary>
        /// Any view with a positive maximum supports selection. XY (maximum 2) and Spectrum
        /// (int.MaxValue) return true, and the four selector or status views (0) return false. An
        /// unlisted type throws, because the exception from MaximumResultsCount propagates.
        /// </summary>
        public static bool SupportsResultSelection(this ResultViewType resultViewType)
        {
            return resultViewType.MaximumResultsCount() > 0;
        }

        /// <summary>
        /// The lower bound on selected results. It is 0 only for the views that take no results.
        /// </summary>
        public static int MinimumResultsCount(this ResultViewType resultViewType)
        {
            switch (resultViewType)
            {
                case ResultViewType.Value:
                case ResultViewType.Spectrum:
                case ResultViewType.Text:
                case ResultViewType.Mapped:
                case ResultViewType.Table:
                case ResultViewType.CrossSection:
                case ResultViewType.Polar:
                case ResultViewType.Trend:
                case ResultViewType.ClusteredTrend:
                case ResultViewType.StatisticsTable:
                case ResultViewType.PlateList:
                case ResultViewType.BarCrossSection:
                case ResultViewType.LoadResultTable:
                case ResultViewType.MultiTrend:
                case ResultViewType.MetaInfo:
                    return 1;
                // XY needs exactly two results, since its minimum and maximum are both 2.
                case ResultViewType.XY:
                    return 2;
                case ResultViewType.TimeRangeSelector:
                case ResultViewType.ResultSelector:
                case ResultViewType.ProductSelector:
                case ResultViewType.Status:
                    return 0;
                default:
                    throw new ApplicationException($"Unsupported result view type {resultViewType}");
            }
        }

        /// <summary>
        /// Upper bound on selected results. Views limited to one result share the value 1.
        /// </summary>
        public static int MaximumResultsCount(this ResultViewType resultViewType)
        {
            switch (resultViewType)
            {
                case ResultViewType.Value:
                case ResultViewType.Text:
                case ResultViewType.Table:
                case ResultViewType.Polar:
                case ResultViewType.Trend:
                case ResultViewType.ClusteredTrend:
                    return 1;
                case ResultViewType.Spectrum:
                case ResultViewType.Mapped:
                case ResultViewType.CrossSection:
                case ResultViewType.StatisticsTable:
                case ResultViewType.PlateList:
                case ResultViewType.BarCrossSection:
                case ResultViewType.LoadResultTable:
                case ResultViewType.MultiTrend:
                case ResultViewType.MetaInfo:
                    // int.MaxValue acts as "no upper limit" for views that can show many results.
                    return int.MaxValue;
                case ResultViewType.XY:
                    return 2;
                case ResultViewType.TimeRangeSelector:
                case ResultViewType.ResultSelector:
                case ResultViewType.ProductSelector:
                case ResultViewType.Status:
                    return 0;
                default:
                    throw new ApplicationException($"Unsupported result view type {resultViewType}");
            }
        }

        /// <summary>
        /// This is a separate table, not derived from MaximumResultsCount. XY allows two results
        /// but returns false here, and TimeRangeSelector returns true although its maximum count is
        /// 0.
        /// </summary>
        public static bool SupportsMultipleResults(this ResultViewType resultViewType)
        {
            switch (resultViewType)
            {
                case ResultViewType.Value:
                case ResultViewType.Text:
                case ResultViewType.XY:
                case ResultViewType.Polar:
                case ResultViewType.Trend:
                case ResultViewType.ClusteredTrend:
                    return false;
                case ResultViewType.Spectrum:
                case ResultViewType.Mapped:
                case ResultViewType.CrossSection:
                case ResultViewType.StatisticsTable:
                case ResultViewType.PlateList:
                case ResultViewType.TimeRangeSelector:
                case ResultViewType.BarCrossSection:
                case ResultViewType.LoadResultTable:
                case ResultViewType.MultiTrend:
                case ResultViewType.MetaInfo:
                    return true;
                case ResultViewType.Table:
                case ResultViewType.ResultSelector:
                case ResultViewType.ProductSelector:
                case ResultViewType.Status:
                    return false;
                default:
                    throw new ApplicationException($"Unsupported result view type {resultViewType}");
            }
        }

        /// <summary>
        /// Creates the default settings object for a new view item of the given type. Value and
        /// Trend share DoubleViewItemSettings; every other listed type gets its own settings class,
        /// for example ResultSelector gets the class with all flags defaulted to true.
        /// </summary>
        public static ViewItemSettingBase CreateViewItemSetting(this ResultViewType resultViewType)
        {
            switch (resultViewType)
            {
                case ResultViewType.Spectrum:
                    return new SpectrumViewItemSettings();
                case ResultViewType.Value:
                case ResultViewType.Trend:
                    return new DoubleViewItemSettings();
                case ResultViewType.MultiTrend:
                    return new MultiTrendViewItemSettings();
                case ResultViewType.ClusteredTrend:
                    return new ClusteredTrendViewItemSettings();
                case ResultViewType.Text:
                    return new StringViewItemSettings();
                case ResultViewType.MetaInfo:
                    return new MetaInfoViewItemSettings();
                case ResultViewType.Mapped:
                    return new MappedViewItemSettings();
                case ResultViewType.Table:
                    return new TableViewItemSettings();
                case ResultViewType.CrossSection:
                    return new CrossSectionViewItemSettings();
                case ResultViewType.BarCrossSection:
                    return new BarCrossSectionViewItemSettings();
                case ResultViewType.XY:
                    return new XYViewItemSettings();
                case ResultViewType.Polar:
                    return new PolarViewItemSettings();
                case ResultViewType.StatisticsTable:
                    return new StatisticsTableViewItemSettings();
                case ResultViewType.PlateList:
                    return new PlateListViewItemSettings();
                case ResultViewType.LoadResultTable:
                    return new LoadResultTableViewItemSettings();
                case ResultViewType.TimeRangeSelector:
                    return new TimeRangeSelectorViewItemSettings();
                case ResultViewType.ResultSelector:
                    return new ResultSelectorViewItemSettings();
                case ResultViewType.ProductSelector:
                    return new ProductSelectorViewItemSettings();
                case ResultViewType.Status:
                    return new StatusViewItemSettings();
                default:
                    throw new ApplicationException($"Unsupported result view type {resultViewType}");
            }
        }

        /// <summary>
        /// Returns false, instead of throwing, when UserInterface.SupportedLiveViewTypes has not
        /// been set.
        /// </summary>
        public static bool IsSupportedInLiveViews(this ResultViewType resultViewType)
        {
            return UserInterface.SupportedLiveViewTypes != null && UserInterface.SupportedLiveViewTypes.Contains(resultViewType);
        }

        public static bool IsSupportedInHistoricalViews(this ResultViewType resultViewType)
        {
            // Same null guard as the live check, applied to
            // UserInterface.SupportedHistoricalViewTypes.
            return UserInterface.SupportedHistoricalViewTypes != null && UserInterface.SupportedHistoricalViewTypes.Contains(resultViewType);
        }

        public static bool IsSupportedInAnyViews(this ResultViewType resultViewType)
        {
            // True if either list contains the type. The historical list is read only when the
            // live check fails.
            return resultViewType.IsSupportedInLiveViews() || resultViewType.IsSupportedInHistoricalViews();
        }
    }
}
