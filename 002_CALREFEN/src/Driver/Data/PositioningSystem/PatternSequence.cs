namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Linq;

    /// <summary>
    /// Ordered patterns that run as one sequence.
    /// </summary>
    [DataContract]
    public class PatternSequence
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public PatternSequence()
        {
            this.Patterns = new List<Pattern>();
        }

        #region Properties

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<Pattern> Patterns { get; set; }

        // for multi scan sequences the pattern sequence is edited by the user and not editable by the measurement distribution.
        [DataMember]
        public bool IsMultiScanSequence { get; set; }

        /// <summary>
        /// Like Dual Coater, the first positioning start in LHS, then for the 2nd scan the positioning jobs starts from RHS
        /// </summary>
        public bool StartsFromLeftAndRight
        {
            get
            {
                // Fewer than two patterns can never start from both sides.
                if (this.Patterns == null || this.Patterns.Count < 2)
                {
                    return false;
                }

                // True only when some pattern starts left (-1) and another starts right (1). Beam
                // starts (0) are ignored.
                var leftStarts = (Patterns.Any(x => x.Preset.GetStartSide() == -1));
                var rightStarts = (Patterns.Any(x => x.Preset.GetStartSide() == 1));

                return leftStarts && rightStarts;
            }
        }

        #endregion
    }
}
