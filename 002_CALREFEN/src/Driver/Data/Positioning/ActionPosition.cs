using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    /// Converts positions and action ids into a object.
    /// </summary>
    [Serializable]
    public class ActionPosition : ICloneable, Common.ITimestamp
    {
        /// <summary>
        /// The action id. This defines what kind of operation is going to be invoked upon the positioning system.
        /// </summary>
        [DataMember(Name = "ActionID")]
        [XmlElement(ElementName = "ActionID")]
        public int ActionId { get; set; }

        /// <summary>
        /// This parameter will passed to the invoked action as a parameter.
        /// </summary>
        [DataMember(Name = "ActionParameter")]
        [XmlElement(ElementName = "ActionParameter")]
        public object ActionParameter { get; set; }

        /// <summary>
        /// Saves the position from the action determined in the action id property.
        /// </summary>
        [DataMember(Name = "PositionValues")]
        [XmlArray(ElementName = "PositionValues")]
        public double[] PositionValues { get; set; }

        [DataMember(Name = "PositionValuesActual")]
        [XmlArray(ElementName = "PositionValuesActual")]
        public double[] PositionValuesActual { get; set; }

        /// <summary>
        /// This are the actual values of the position begin of the specified axes at the time of moving on.
        /// </summary>
        /// <value>The position values begin.</value>
        [DataMember(Name = "BeginPositionValues")]
        [XmlArray(ElementName = "BeginPositionValues")]
        public double[] BeginPositionValues { get; set; }

        /// <summary>
        /// This are the actual values of the position begin of the specified axes at the time of moving on.
        /// </summary>
        /// <value>The position values begin.</value>
        [DataMember(Name = "BeginPositionValuesActual")]
        [XmlArray(ElementName = "BeginPositionValuesActual")]
        public double[] BeginPositionValuesActual { get; set; }

        /// <summary>
        /// This are the actual values of the position at the time of positioning.
        /// </summary>
        /// <value>The position values end.</value>
        [DataMember(Name = "EndPositionValues")]
        [XmlArray(ElementName = "EndPositionValues")]
        public double[] EndPositionValues { get; set; }

        /// <summary>
        /// This are the actual values of the position at the time of positioning.
        /// </summary>
        /// <value>The position values end.</value>
        [DataMember(Name = "EndPositionValuesActual")]
        [XmlArray(ElementName = "EndPositionValuesActual")]
        public double[] EndPositionValuesActual { get; set; }

        /// <summary>
        /// Gets or sets the digital input, terminal 1
        /// </summary>
        /// <value>The digital input value</value>
        [DataMember(Name = "DigInT1")]
        [XmlElement(ElementName = "DigInT1")]
        public uint? DigInT1 { get; set; }

        /// <summary>
        /// Gets or sets the digital input, terminal 2
        /// </summary>
        /// <value>The digital input value</value>
        [DataMember(Name = "DigInT2")]
        [XmlElement(ElementName = "DigInT2")]
        public uint? DigInT2 { get; set; }

        /// <summary>
        /// Gets or sets the measurement unit mask.
        /// </summary>
        /// <value>The measurement unit mask.</value>
        [DataMember(Name = "MeasurementUnitMask")]
        [XmlElement(ElementName = "MeasurementUnitMask")]
        public ulong MeasurementUnitMask { get; set; }

        /// <summary>
        /// Gets or sets the measurement channel mask.
        /// </summary>
        /// <value>The measurement channel mask.</value>
        [DataMember(Name = "MeasChannelMask")]
        [XmlElement(ElementName = "MeasChannelMask")]
        public ulong MeasChannelMask { get; set; }

        /// <summary>
        /// Gets or sets the numeric channel mask.
        /// </summary>
        /// <value>The numeric channel mask.</value>
        [DataMember(Name = "NumericalChannelMask")]
        [XmlElement(ElementName = "NumericalChannelMask")]
        public ulong NumericalChannelMask { get; set; }

        /// <summary>
        /// Gets or sets the digital channel mask.
        /// </summary>
        /// <value>The digital channel mask.</value>
        [DataMember(Name = "DigitalChannelMask")]
        [XmlElement(ElementName = "DigitalChannelMask")]
        public ulong DigitalChannelMask { get; set; }

        /// <summary>
        /// Gets or sets the index of the meas point.
        /// </summary>
        /// <value>The index of the meas point.</value>
        [DataMember(Name = "MeasPointIndex")]
        [XmlElement(ElementName = "MeasPointIndex")]
        public int MeasPointIndex { get; set; }

        /// <summary>
        /// Gets or sets the duration ms of a previous dedicated measurement.
        /// </summary>
        /// <value>The duration ms.</value>
        [DataMember(Name = "DurationMs")]
        [XmlElement(ElementName = "DurationMs")]
        public int DurationMs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event related to this action position has been fully handled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has been handled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsHandled { get; set; }

        /// <summary>
        /// Defaults to the creation time through SetDefaultValues.
        /// </summary>
        private DateTime _timeStamp;


        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        [DataMember]
        public DateTime TimeStamp
        {
            get => _timeStamp;
            set => _timeStamp = value;
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionPosition"/> class.
        /// </summary>
        public ActionPosition()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionPosition"/> class.
        /// </summary>
        /// <param name="positionValues">The position values.</param>
        /// <param name="actionID">The action ID.</param>
        /// <param name="actionParameter">The action parameter.</param>
        public ActionPosition(double[] positionValues, int actionID, object actionParameter) : this()
        {
            PositionValues = positionValues;
            // The begin and end arrays are independent copies, so changing one does not change
            // PositionValues. positionValues must not be null here.
            BeginPositionValues = (double[])positionValues.Clone();   // positions are usually equal for short action positions
            EndPositionValues = (double[])positionValues.Clone();

            ActionId = actionID;
            ActionParameter = actionParameter;
        }

        /// <summary>
        /// Indicates whether this action position will lead to a measurement trigger.
        ///  i.e. causing measurement data to be acqired.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [invokes measurement]; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        [DataMember]
        public bool InvokesMeasurement
        {
            // Bit 0 of ActionId is the measurement flag. Setting or clearing it leaves all other
            // action bits untouched. Example: 4 becomes 5 and 5 becomes 4.
            get => (ActionId & 1) != 0;
            set
            {
                if (value)
                {
                    ActionId |= 1;
                }
                else
                {
                    ActionId &= ~1;
                }
            }
        }

        /// <summary>
        /// Determines whether this instance is hardware triggered.
        /// When true, the Measure Next will be called while performing a non-measurement positioning action, e.g. setting
        /// a DO output (laser, shutter, ...)
        /// 
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is hardware triggered; otherwise, <c>false</c>.
        /// </returns>
        [XmlIgnore]
        public bool IsHardwareTriggered
        {
            // True only when bit 0 is set and the SetDigitalOut flag is present in ActionId.
            get => InvokesMeasurement && ((Constants.ActionId) ActionId).HasFlag(Constants.ActionId.SetDigitalOut);
        }

        private void SetDefaultValues()
        {
            // Empty arrays rather than null, so ToString and Clone can enumerate and copy without
            // null checks.
            PositionValues = new double[0];
            PositionValuesActual = new double[0];

            BeginPositionValues = new double[0];
            BeginPositionValuesActual = new double[0];
            EndPositionValues = new double[0];
            EndPositionValuesActual = new double[0];

            // All bits set, so a new position selects every measurement, numerical and digital
            // channel unless narrowed.
            MeasChannelMask = ulong.MaxValue;
            NumericalChannelMask = ulong.MaxValue;
            DigitalChannelMask = ulong.MaxValue;
            // -1 marks "not assigned"; valid indices and durations are non-negative.
            MeasPointIndex = -1;
            DurationMs = -1;
            TimeStamp = CalrefenDateTime.Now;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionPosition"/> class.
        /// </summary>
        /// <param name="p">The p.</param>
        public ActionPosition(ActionPosition p) : this()
        {
            // Arrays are shared by reference, not copied. Masks, parameter, digital inputs and
            // index are not copied and keep their defaults; TimeStamp is the current time. Use
            // Clone for an independent copy.
            PositionValues = p.PositionValues;
            PositionValuesActual = p.PositionValuesActual;

            BeginPositionValues = p.BeginPositionValues;
            BeginPositionValuesActual = p.BeginPositionValuesActual;
            EndPositionValues = p.EndPositionValues;
            EndPositionValuesActual = p.EndPositionValuesActual;

            ActionId = p.ActionId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionPosition"/> class.
        /// </summary>
        /// <param name="positionValues">The position values.</param>
        /// <param name="positionValuesActual">The position values actual.</param>
        /// <param name="actionID">The action ID.</param>
        /// <param name="actionParameter">The action parameter.</param>
        public ActionPosition(double[] positionValues, double [] positionValuesActual, int actionID, object actionParameter) : this()
        {
            PositionValues = positionValues;
            PositionValuesActual = positionValuesActual;
            ActionId = actionID;
            ActionParameter = actionParameter;
        }

        #endregion Constructors

        /// <summary>
        /// Short log form: positions with G04 formatting, then the four masks in binary.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("AcP: [");
            foreach (double v in PositionValues)
            {
                sb.Append(v.ToString("G04"));
                sb.Append("; ");
            }

            sb.Append("] AID:");
            sb.Append(ActionId);
            if (ActionParameter != null)
            {
                sb.AppendFormat(" {0}", ActionParameter);
            }

            sb.AppendFormat("\r\nM: {0} \r\nN: {1} \r\nD: {2} \r\nMu: {3}", 
                Logger.ConvertByteToBinaryString(MeasChannelMask, 8),
                Logger.ConvertByteToBinaryString(NumericalChannelMask, 8),
                Logger.ConvertByteToBinaryString(DigitalChannelMask, 8),
                Logger.ConvertByteToBinaryString(MeasurementUnitMask, 8));
            return sb.ToString();
        }

        /// <summary>
        /// Longer log form that adds the two digital inputs; a null input prints as empty.
        /// </summary>
        public string ToFullString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("AcP: [");
            foreach (double v in PositionValues)
            {
                sb.Append(v.ToString("R02"));
                sb.Append("; ");
            }

            sb.Append("] AID:");
            sb.Append(ActionId);
            if (ActionParameter != null)
            {
                sb.AppendFormat(" {0}", ActionParameter);
            }

            sb.AppendFormat(" DI(T1): {0} DI(T2): {1}", DigInT1, DigInT2);

            return sb.ToString();
        }

        /// <summary>
        /// Compares only ActionId and PositionValues, using exact double equality. Masks,
        /// parameter, timestamps and the other arrays are ignored. This is an overload, not an
        /// override of object.Equals.
        /// </summary>
        public bool Equals(ActionPosition ap)
        {
            if (ap == null)
            {
                return false;
            }

            if (ap.ActionId != ActionId)
            {
                return false;
            }

            // Exactly one side null means not equal. Both null means equal once the ids match.
            if ((ap.PositionValues == null) ^ (PositionValues == null))
            {
                return false;
            }

            if ((ap.PositionValues == null) && (PositionValues == null))
            {
                return true;
            }

            if (ap.PositionValues.Length != PositionValues.Length)
            {
                return false;
            }

            for (int i = 0; i < ap.PositionValues.Length; i++)
            {
                if (ap.PositionValues[i] != PositionValues[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deep-copies all six position arrays and keeps TimeStamp. ActionParameter is shared by
        /// reference and IsHandled is not copied. All arrays must be non-null.
        /// </summary>
        public object Clone()
        {
            return new ActionPosition((double[]) PositionValues.Clone(), (double[]) PositionValuesActual.Clone(), ActionId, ActionParameter)
            { 
                DigitalChannelMask = DigitalChannelMask, NumericalChannelMask = NumericalChannelMask, MeasChannelMask = MeasChannelMask,
                MeasPointIndex = MeasPointIndex, MeasurementUnitMask = MeasurementUnitMask, DigInT1 = DigInT1, DigInT2 = DigInT2, DurationMs = DurationMs,
                TimeStamp = TimeStamp,
                BeginPositionValues = (double[]) BeginPositionValues.Clone(), BeginPositionValuesActual = (double[]) BeginPositionValuesActual.Clone(),
                EndPositionValues = (double[]) EndPositionValues.Clone(), EndPositionValuesActual = (double[]) EndPositionValuesActual.Clone()
            };
        }
    }
}
