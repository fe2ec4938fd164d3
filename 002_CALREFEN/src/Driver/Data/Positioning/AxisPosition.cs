/*
 * Holds one axis move target in public fields: axis index, position, velocity, and acceleration
 * and deceleration ramps, plus a timestamp. The two copy paths differ. The copy constructor copies
 * the five motion fields but not TimeStamp. Clone builds through the five-argument constructor and
 * then sets TimeStamp explicitly. ToString formats the values on one line for logging.
 */
using System;
using System.Text;

using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Data.Positioning
{
    [Serializable]
    public class AxisPosition : ICloneable
    {
        public double AccRamp;

        public int AxisIndex;

        public double DecRamp;

        public double PositionValue;

        public double Velocity;

        public DateTime TimeStamp { get; set; }

        public AxisPosition()
        {
            TimeStamp = CalrefenDateTime.Now;
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one, so TimeStamp is not set to the
        /// current time and stays default(DateTime) rather than taking the source's value.
        /// </summary>
        public AxisPosition(AxisPosition p)
        {
            AxisIndex = p.AxisIndex;
            AccRamp = p.AccRamp;
            DecRamp = p.DecRamp;
            PositionValue = p.PositionValue;
            Velocity = p.Velocity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisPosition"/> class.
        /// </summary>
        /// <param name="acceleration">The acceleration.</param>
        /// <param name="decceleration">The decceleration.</param>
        /// <param name="axisIndex">Index of the axis.</param>
        /// <param name="position">The position.</param>
        /// <param name="velocity">The velocity.</param>
        public AxisPosition(double acceleration, double decceleration, int axisIndex, double position, double velocity)
        {
            // TimeStamp is left at default(DateTime) here, which is why Clone sets it in an object
            // initializer.
            AxisIndex = axisIndex;
            AccRamp = acceleration;
            DecRamp = decceleration;
            PositionValue = position;
            Velocity = velocity;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("AxP: ");
            sb.AppendFormat("Idx: {0}", AxisIndex);
            sb.Append(" Pos: ");
            sb.Append(PositionValue.ToString("R02"));
            sb.Append(" Velo: ");
            sb.Append(Velocity.ToString("R02"));
            sb.Append(" Acc: ");
            sb.Append(AccRamp.ToString("R02"));
            sb.Append(" Dec: ");
            sb.Append(DecRamp.ToString("R02"));
            return sb.ToString();
        }

        #region ICloneable Members

        public object Clone()
        {
            // The initializer runs after the constructor, so the copy ends up with the source's
            // TimeStamp instead of default(DateTime).
            return new AxisPosition(AccRamp, DecRamp, AxisIndex, PositionValue, Velocity){ TimeStamp = this.TimeStamp};
        }

        #endregion
    }
}
