using System;
using CALREFEN.Toolkit.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents the information about a point of a <see cref="IClusterData"/>.
    /// </summary>
    public struct SCClusteredTrendPointInformation : IComparable
    {
        #region Properties

        /// <summary>
        /// Gets the timestamp of the point.
        /// </summary>
        public DateTime TimeStamp => Data.TimeStamp;

        /// <summary>
        /// Gets or sets the point in the <see cref="IClusterData"/>.
        /// </summary>
        public ClusterData Data { get; set; }

        /// <summary>
        /// Orders points by their timestamp only, so two points with the same timestamp compare as
        /// equal whatever their data.
        /// </summary>
        public int CompareTo(object obj)
        {
            DateTime thisTimestamp = TimeStamp;

            // The cast throws InvalidCastException when obj is not a
            // SCClusteredTrendPointInformation, and a null obj also throws because the struct
            // cannot be unboxed from null.
            return thisTimestamp.CompareTo(((SCClusteredTrendPointInformation)obj).TimeStamp);
        }

        #endregion
    }
}
