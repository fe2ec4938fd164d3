/*
 * Wraps a serializable Property that holds an integration time in milliseconds with lower and
 * upper bounds. Values assigned through Value snap to multiples of StepWidth. The numeric
 * constructors round the minimum up onto the step grid and raise a too-small value to it. Wrapping
 * an existing Property leaves StepWidth at 0, so no snapping happens.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Core
{
    [DataContract]
    public class IntegrationTime
    {
        [DataMember]
        private readonly Property _property;

        public double Min => _property.MinValue ?? 0;
        public double Max => _property.MaxValue ?? 0;
        public double StepWidth { get; private set; }

        public double Value
        {
            get => (double)_property.Value;
            set => _property.Value = StepWidth > 0 ? EnsureStepWidth(value, StepWidth) : value;
        }

        public static double EnsureStepWidth(double value, double stepWidth)
        {
            // For example, 12.34 with step 0.1 gives Round(123.4) = 123, which yields 12.3. The
            // outer rounding to 3 decimals removes floating-point residue from the multiplication.
            return System.Math.Round(stepWidth * System.Math.Round(value / stepWidth), 3);
        }

        public IntegrationTime() : this(0, 0.01, 5000, 0.1)
        {
        }

        public IntegrationTime(double value, double min, double max, double stepWidth = 0.1)
        {
            var tempMin = stepWidth != 0 ? EnsureStepWidth(min, stepWidth) : min;
            // A minimum that rounds down is pushed up one step. With min 0.01 and step 0.1 it
            // rounds to 0, then becomes 0.1, which is the effective Min of the parameterless
            // constructor.
            if (min - tempMin > 1e-5)
            {
                tempMin += stepWidth;
            }
            // Only the lower bound is enforced here, and the initial value is not snapped to the
            // step.
            if (value < tempMin)
            {
                value = tempMin;
            }
            _property = new Property("IntegrationTime", typeof(double), value)
            {
                MinValue = tempMin,
                MaxValue = max
            };
            StepWidth = stepWidth;
        }

        /// <summary>
        /// StepWidth stays 0 on this path, so the Value setter stores assignments unchanged.
        /// </summary>
        public IntegrationTime(Property property)
        {
            _property = property;
        }

        /// <summary>
        /// Builds a new Property through the numeric constructor, which applies the minimum
        /// rounding again.
        /// </summary>
        public IntegrationTime Clone()
        {
            return new IntegrationTime(Value, Min, Max, StepWidth);
        }

        public override string ToString()
        {
            return string.Format("{0} ms", Value);
        }
    }
}
