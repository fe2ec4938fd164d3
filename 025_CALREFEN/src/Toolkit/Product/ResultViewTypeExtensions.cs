/*
 * Maps each result view type to the rules a view of that kind follows. These rules cover which
 * result types and result source types it accepts, how many results it needs and allows, whether
 * it takes several, and which settings object it starts with. Every switch here ends in a default
 * that throws ApplicationException, so a view type added to the enum needs a case in each switch,
 * or those calls fail at run time. SupportsResultSelection builds on MaximumResultsCount, and
 * IsSupportedInAnyViews combines the live and historical checks. Those two checks read arrays from
 * UserInterface on each call instead of switching.
 */
using CALREFEN.Math.Calculation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit.Product
{
   /// <summary>
   /// All members are extension methods on ResultViewType, so callers write
   /// viewType.IsMatching(resultType) and so on; the class keeps no state of its own.
   /// </summary>
   public static class ResultViewTypeExtensions
   {
      /// <summary>
      /// Extension method to determine if a result view type matches the supplied result type. For examples a time profile view should match a result with result type Time.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <param name="resultType"></param>
      /// <returns></returns>
      public static bool IsMatching(this ResultViewType resultViewType, ResultType resultType)
      {
         // Answers for a single pair instead of building a list. For example, Spectrum with
         // TimeSpectrum gives true, Trend with Spectrum gives false, and Polar is true only for
         // Angle.
         switch (resultViewType)
         {
            case ResultViewType.Spectrum:
               return resultType == ResultType.Spectrum || resultType == ResultType.TimeSpectrum;
            case ResultViewType.String:
               return resultType == ResultType.String;
            // Accepts any result type except None, the only case in this switch that is not an
            // equality test against fixed result types.
            case ResultViewType.MetaInfoViewItem:
               return resultType != ResultType.None;
            case ResultViewType.Mapped:
               return resultType == ResultType.Time;
            case ResultViewType.Trend:
            case ResultViewType.Table:
            case ResultViewType.CrossSection:
            case ResultViewType.XY:
            case ResultViewType.Gauge:
            case ResultViewType.ClusteredTrend:
            case ResultViewType.StatisticsTable:
            case ResultViewType.PlateList:
            case ResultViewType.BarCrossSection:
            case ResultViewType.LoadResultTable:
            case ResultViewType.MultiTrend:
               return resultType == ResultType.Time;
            case ResultViewType.Polar:
               return resultType == ResultType.Angle;
            // These four match no result type, in line with the zero they get from
            // MaximumResultsCount below.
            case ResultViewType.TimeRangeSelector:
            case ResultViewType.ResultSelector:
            case ResultViewType.ProductSelector:
            case ResultViewType.Status:
               return false;
            // Reached by any enum value not listed above, including an integer cast to
            // ResultViewType outside the declared members; the message names that value.
            default:
               throw new ApplicationException($"Unsupported result view type {resultViewType}");
         }
      }

      /// <summary>
      /// Get a list of the result source types supported by the specified result view type.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <returns></returns>
      public static List<ResultSourceType> GetSupportedResultSourceTypes(this ResultViewType resultViewType)
      {
         // Returns a new list on every call, so a caller may add to or remove from it without
         // affecting later calls.
         switch (resultViewType)
         {
            // These six view types accept both Laser and System sources; the next group accepts
            // Laser alone.
            case ResultViewType.Trend:
            case ResultViewType.Spectrum:
            case ResultViewType.String:
            case ResultViewType.XY:
            case ResultViewType.Gauge:
            case ResultViewType.MultiTrend:
               return new List<ResultSourceType>()
               {
                  ResultSourceType.Laser,
                  ResultSourceType.System
               };
            case ResultViewType.Mapped:
            case ResultViewType.Table:
            case ResultViewType.CrossSection:
            case ResultViewType.Polar:
            case ResultViewType.ClusteredTrend:
            case ResultViewType.StatisticsTable:
            case ResultViewType.PlateList:
            case ResultViewType.BarCrossSection:
            case ResultViewType.LoadResultTable:
            case ResultViewType.MetaInfoViewItem:
               return new List<ResultSourceType>()
               {
                  ResultSourceType.Laser
               };
            // An empty list, not null, stands for "no result source", so callers can iterate the
            // result without a null check.
            case ResultViewType.TimeRangeSelector:
            case ResultViewType.ResultSelector:
            case ResultViewType.ProductSelector:
            case ResultViewType.Status:
               return new List<ResultSourceType>();
            default:
               throw new ApplicationException($"Unsupported result view type {resultViewType}");
         }
      }

      /// <summary>
      /// Get a list of the result types supported by the specified result view type.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <returns></returns>
      public static List<ResultType> GetSupportedResultTypes(this ResultViewType resultViewType)
      {
         // Like GetSupportedResultSourceTypes, this builds a fresh list per call. For example,
         // Spectrum yields two entries (Spectrum and TimeSpectrum), while Mapped and the
         // trend-like group yield only Time.
         switch (resultViewType)
         {
            case ResultViewType.Spectrum:
               return new List<ResultType>()
               {
                  ResultType.Spectrum,
                  ResultType.TimeSpectrum
               };
            // Lists four result types for the meta info view; String and None are not among them.
            case ResultViewType.MetaInfoViewItem:
               return new List<ResultType>()
               {
                  ResultType.Spectrum,
                  ResultType.TimeSpectrum,
                  ResultType.Time,
                  ResultType.Angle
               };
            case ResultViewType.Mapped:
               return new List<ResultType>
               {
                  ResultType.Time
               };
            case ResultViewType.Trend:
            case ResultViewType.Table:
            case ResultViewType.CrossSection:
            case ResultViewType.XY:
            case ResultViewType.Gauge:
            case ResultViewType.ClusteredTrend:
            case ResultViewType.StatisticsTable:
            case ResultViewType.PlateList:
            case ResultViewType.BarCrossSection:
            case ResultViewType.LoadResultTable:
            case ResultViewType.MultiTrend:
               return new List<ResultType>()
               {
                  ResultType.Time
               };
            case ResultViewType.String:
               return new List<ResultType>()
               {
                  ResultType.String,
               };
            case ResultViewType.Polar:
               return new List<ResultType>()
               {
                  ResultType.Angle
               };
            // An empty list for the view types that take no result type.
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
      /// Returns true if this result view type supports selecting results.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <returns></returns>
      public static bool SupportsResultSelection(this ResultViewType resultViewType)
      {
         // Derived from MaximumResultsCount instead of its own table. XY (2), the single-result
         // views (1) and the unbounded views (int.MaxValue) give true, and the four selector and
         // status types (0) give false. An unlisted type throws through that call.
         return MaximumResultsCount(resultViewType) > 0;
      }

      /// <summary>
      /// Get the minimum number of results required for the specified result view type.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <returns></returns>
      public static int MinimumResultsCount(this ResultViewType resultViewType)
      {
         // Together with MaximumResultsCount this gives a range per view type. XY needs exactly
         // two results (minimum 2, maximum 2), Trend exactly one, and Spectrum at least one with
         // no upper bound.
         switch (resultViewType)
         {
            case ResultViewType.XY:
               return 2;
            case ResultViewType.Spectrum:
            case ResultViewType.Trend:
            case ResultViewType.Mapped:
            case ResultViewType.Gauge:
            case ResultViewType.Polar:
            case ResultViewType.String:
            case ResultViewType.Table:
            case ResultViewType.CrossSection:
            case ResultViewType.MultiTrend:
            case ResultViewType.StatisticsTable:
            case ResultViewType.PlateList:
            case ResultViewType.BarCrossSection:
            case ResultViewType.ClusteredTrend:
            case ResultViewType.LoadResultTable:
            case ResultViewType.MetaInfoViewItem:
               return 1;
            // Zero means a view of this kind needs no result at all.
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
      /// Get the maximum number of results supported for the specified result view tyupe.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <returns></returns>
      public static int MaximumResultsCount(this ResultViewType resultViewType)
      {
         switch (resultViewType)
         {
            case ResultViewType.XY:
               return 2;
            case ResultViewType.Trend:
            case ResultViewType.String:
            case ResultViewType.Table:
            case ResultViewType.Polar:
            case ResultViewType.Gauge:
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
            case ResultViewType.MetaInfoViewItem:
               // int.MaxValue stands for "no upper bound". Adding to it in unchecked arithmetic
               // wraps to a negative number (int.MaxValue + 1 becomes int.MinValue), so compare
               // against it rather than computing with it.
               return int.MaxValue;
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
      /// Determines if the result view type supports multiple results.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <returns></returns>
      public static bool SupportsMultipleResults(this ResultViewType resultViewType)
      {
         // Decided by its own table instead of being computed from MaximumResultsCount, so a
         // change to one of the two does not carry over to the other.
         switch (resultViewType)
         {
            case ResultViewType.Trend:
            case ResultViewType.String:
            case ResultViewType.XY:
            case ResultViewType.Polar:
            case ResultViewType.Gauge:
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
            case ResultViewType.MetaInfoViewItem:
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
      /// Factory that returns a new settings object of the class belonging to the view type,
      /// holding that class's constructor defaults. For example, Spectrum yields a
      /// SpectrumViewItemSettings stamped with its CurrentVersion.
      /// </summary>
      public static ViewItemSettingBase CreateViewItemSetting(this ResultViewType resultViewType)
      {
         switch (resultViewType)
         {
            case ResultViewType.Spectrum:
               return new SpectrumViewItemSettings();
            // Trend and Gauge share one settings class, so a change to DoubleViewItemSettings
            // affects both views.
            case ResultViewType.Trend:
            case ResultViewType.Gauge:
               return new DoubleViewItemSettings();
            case ResultViewType.MultiTrend:
               return new MultiTrendViewItemSettings();
            case ResultViewType.ClusteredTrend:
               return new ClusteredTrendViewItemSettings();
            case ResultViewType.String:
               return new StringViewItemSettings();
            case ResultViewType.MetaInfoViewItem:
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
      /// Determines if the result view type is supported in live views.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <returns></returns>
      public static bool IsSupportedInLiveViews(this ResultViewType resultViewType)
      {
         // Reads the array from UserInterface on every call, so a changed array is seen by the
         // next call. A null array counts as no support rather than an error. Because there is no
         // switch here, a type missing from the array simply gives false, and Contains from
         // System.Linq scans the array linearly.
         ResultViewType[] supportedTypes = UserInterface.SupportedLiveViewTypes;
         return supportedTypes != null && supportedTypes.Contains(resultViewType);
      }

      /// <summary>
      /// Determines if the result view type is supported in historical views.
      /// </summary>
      /// <param name="resultViewType"></param>
      /// <returns></returns>
      public static bool IsSupportedInHistoricalViews(this ResultViewType resultViewType)
      {
         // Same pattern as the live check, against the historical array.
         ResultViewType[] supportedTypes = UserInterface.SupportedHistoricalViewTypes;
         return supportedTypes != null && supportedTypes.Contains(resultViewType);
      }

      /// <summary>
      /// True when the type appears in either the live or the historical array.
      /// </summary>
      public static bool IsSupportedInAnyViews(this ResultViewType resultViewType)
      {
         // The || short-circuits, so the historical array is read only when the live check gives
         // false.
         return IsSupportedInLiveViews(resultViewType) || IsSupportedInHistoricalViews(resultViewType);
      }
   }
}
