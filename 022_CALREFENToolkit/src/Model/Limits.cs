using System.Collections.Generic;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// Tolerance bands as point series over x. Each series stays null until set, and single points
    /// may hold null coordinates.
    /// </summary>
    public class Limits
    {
        /// <summary>
        /// The nominal value at each x
        /// </summary>
        public IEnumerable<NullablePoint> Nominal { get; set; }

        /// <summary>
        /// The upper warning tolerance at each x
        /// </summary>
        public IEnumerable<NullablePoint> UpperWarning { get; set; }

        /// <summary>
        /// The lower warning tolerance at each x
        /// </summary>
        public IEnumerable<NullablePoint> LowerWarning { get; set; }

        /// <summary>
        /// The upper error tolerance at each x
        /// </summary>
        public IEnumerable<NullablePoint> UpperError { get; set; }

        /// <summary>
        /// The lower error tolerance at each x
        /// </summary>
        public IEnumerable<NullablePoint> LowerError { get; set; }
    }
}
