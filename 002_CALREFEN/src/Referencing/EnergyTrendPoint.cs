namespace CALREFEN.Referencing
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Used to represent a trend point of the energy
    /// </summary>
    [Serializable]
    [DataContract(Name = "EnergyTrendPoint")]
    public struct EnergyTrendPoint
    {
        /// <summary>
        ///     Gets or sets the x value of the point (timestamp).
        /// </summary>
        /// <value>
        ///     The time of the trend point
        /// </value>
        [DataMember(Name = "X")]
        public DateTime X { get; set; }

        /// <summary>
        ///     Gets or sets the y value of the point (mean|max).
        /// </summary>
        /// <value>
        ///     The mean|max value of the trend point.
        /// </value>
        [DataMember(Name = "Y")]
        public double Y { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnergyTrendPoint" /> class.
        /// </summary>
        /// <param name="x">The x timestamp.</param>
        /// <param name="y">The y value (mean|max).</param>
        public EnergyTrendPoint(DateTime x, double y)
            : this()
        {
            // Chaining to this() is needed so the auto-properties can be assigned inside the
            // struct constructor.
            this.X = x;
            // Y is stored unchanged; callers supply it already divided by exposure time.
            this.Y = y;
        }
    }
}
