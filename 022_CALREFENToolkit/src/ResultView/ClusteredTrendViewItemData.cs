/*
 * Carries the clusters shown for one result description in a clustered trend view, plus an
 * optional forced count.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using CALREFEN.Math.Calculation;

    [DataContract]
    public class ClusteredTrendViewItemData
    {
        [DataMember]
        public List<ClusterData> Clusters { get; set; }

        [DataMember]
        public ResultDescription Info { get; set; }

        /// <summary>
        /// The constructor does not set this, so it is null unless assigned afterwards.
        /// </summary>
        [DataMember]
        public int? ForcedCount { get; set; }

        public ClusteredTrendViewItemData(ResultDescription info, List<ClusterData> clusters)
        {
            this.Info = info;
            this.Clusters = clusters;
        }
    }
}
