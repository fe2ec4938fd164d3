/*
 * Bundles what a trend chart needs to render: trend data, duration, stacking groups of ids, an
 * optional forced time range and the result graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Math;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    internal class AdtTrendChartRenderData
    {
        public AdtTrendChartRenderData(List<AdtTrendData> trends, TrendDuration duration, List<List<Guid>> stackingGroups, ResultGraph resultGraph)
        {
            Trends = trends;
            Duration = duration;
            StackingGroups = stackingGroups;
            ResultGraph = resultGraph;
        }

        public List<AdtTrendData> Trends { get; }
        public TrendDuration Duration { get; }
        public List<List<Guid>> StackingGroups { get; }
        public DateTimeRange? ForcedTimeRange { get; set; }
        public ResultGraph ResultGraph { get; }

        /// <summary>
        /// Only the trends are copied, each through its own GetCopyForFreeze. The other values are
        /// passed along as they are, and ForcedTimeRange is left unset on the copy.
        /// </summary>
        public AdtTrendChartRenderData GetCopyForFreeze()
        {

            return new AdtTrendChartRenderData(Trends.Select(x => x.GetCopyForFreeze()).ToList(),
                Duration,
                StackingGroups,
                ResultGraph);
        }

    }
}
