using System.Collections.Generic;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// This class defines the nominal and tolerance limits
    /// </summary>    
    public class Limits
    {
        /// <summary>
        /// Gets or sets the nominal points.
        /// </summary>
        public IEnumerable<NullablePoint> Nominal { get; set; }

        /// <summary>
        /// Gets or sets the upper warning points.
        /// </summary>
        public IEnumerable<NullablePoint> UpperWarning { get; set; }

        /// <summary>
        /// Gets or sets the lower warning points.
        /// </summary>
        public IEnumerable<NullablePoint> LowerWarning { get; set; }

        /// <summary>
        /// Gets or sets the upper error points.
        /// </summary>
        public IEnumerable<NullablePoint> UpperError { get; set; }

        /// <summary>
        /// Gets or sets the lower error points.
        /// </summary>
        public IEnumerable<NullablePoint> LowerError { get; set; }
    }
}
