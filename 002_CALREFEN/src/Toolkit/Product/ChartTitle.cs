using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Chart title settings
    /// </summary>
    [DataContract]
    public class ChartTitle : ICloneable<ChartTitle>, ICloneable
    {
        /// <summary>
        /// Mode of the title
        /// </summary>
        [DataMember]
        public ChartTitleMode ChartTitleMode { get; set; }

        /// <summary>
        /// Display a custom title (!=null) if ChartTitleMode = ChartTitleMode.CustomTitle
        /// </summary>
        [DataMember]
        public string CustomTitle { get; set; }

        /// <summary>
        /// parameterless constructor for XML serialization.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public ChartTitle() { }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="chartTitleMode">Mode of the title</param>
        /// <param name="customTitle">The title to display</param>
        public ChartTitle(ChartTitleMode chartTitleMode, string customTitle)
        {
            ChartTitleMode = chartTitleMode;
            CustomTitle = customTitle;
        }

        protected bool Equals(ChartTitle other)
        {
            // Null and empty custom titles compare as different.
            return ChartTitleMode == other.ChartTitleMode && CustomTitle == other.CustomTitle;
        }

        /// <exclude />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((ChartTitle) obj);
        }

        /// <exclude />
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int) ChartTitleMode;
                // A null title leaves only the mode in the hash, which stays consistent with
                // Equals because null equals only null.
                if (CustomTitle != null)
                {
                    hashCode = (hashCode * 397) ^ CustomTitle.GetHashCode();
                }

                return hashCode;
            }
        }

        public ChartTitle Clone()
        {
            return new ChartTitle(ChartTitleMode, CustomTitle);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Default settings of a chart title
        /// </summary>
        public static readonly ChartTitle Default = new ChartTitle();
    }
}
