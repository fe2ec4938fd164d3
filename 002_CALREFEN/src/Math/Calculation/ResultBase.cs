/*
 * Generic base for calculation results. It stores a typed Value with a timestamp, tolerance level,
 * description, flags and reason, and exposes the value untyped through IResult. The constructors
 * chain down to the parameterless one. So every result gets the creation time, ToGetError and an
 * empty description first, and then later arguments overwrite them. The Create*Result factory
 * methods build sibling results of other value types that carry the same Identifier.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;

namespace CALREFEN.Math.Calculation
{
    [Serializable]
    [DataContract]
    public abstract class ResultBase<TValue> : IResult<TValue>
    {
        /// <summary>
        /// Backing field for Error; the property only reads and writes it.
        /// </summary>
        private ToleranceLevel _Error;

        protected ResultBase()
        {
            // The timestamp is taken when the result object is built, not when its Value is set
            // later.
            this.TimeStamp = CalrefenDateTime.Now;
            this.Error = ToleranceLevel.ToGetError;
            // An empty description built through the four-argument constructor, so Info is never
            // null here and its Inputs list starts empty.
            this.Info = new ResultDescription(Guid.Empty, string.Empty, string.Empty, string.Empty);
        }

        protected ResultBase(TValue value) : this()
        {
            this.Value = value;
        }

        /// <summary>
        /// Runs this(value) first, so the default Info is built and then replaced with description.
        /// </summary>
        protected ResultBase(TValue value, ResultDescription description) : this(value)
        {
            this.Info = description;
        }

        protected ResultBase(TValue value, ToleranceLevel error) : this(value)
        {
            Error = error;
        }

        /// <summary>
        /// Chain: this(value, description) calls this(value), which calls the parameterless
        /// constructor, and then Error is set last.
        /// </summary>
        protected ResultBase(TValue value, ResultDescription description, ToleranceLevel error)
            : this(value, description)
        {
            Error = error;
        }

        [DataMember]
        public string ProcessControllerName { get; set; }

        [DataMember]
        [XmlIgnore]
        public UInt64 Identifier { get; set; }

        /// <summary>
        /// Explicit implementation so that callers holding only IResult get the value as an object;
        /// a value-type TValue is boxed here.
        /// </summary>
        [IgnoreDataMember]
        Object IResult.Value { get { return this.Value; } }

        [DataMember]
        public TValue Value { get; set; }

        [DataMember]
        public ToleranceLevel Error
        {
            get { return _Error; }
            set { _Error = value; }
        }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public EvaluationDescription EvaluationData { get; set; }

        [DataMember]
        public ResultDescription Info { get; set; }

        /// <summary>
        /// Each derived result reports its own kind. It is not serialized because it is fixed by
        /// the concrete type.
        /// </summary>
        [IgnoreDataMember]
        public abstract ResultType ResultType { get; }

        [DataMember]
        public ResultFlags ResultFlags { get; set; }

        [DataMember]
        public InvalidOrUnsafeReasonFromCalculation InvalidOrUnsafeReason { get; set; }

        public virtual IDoubleResult CreateDoubleResult(ResultDescription description, double value)
        {
            // Only Identifier is carried over from this result; ProcessControllerName, Error,
            // flags and timestamp start fresh in the new result.
            return new DoubleResult(value, description) { Identifier = this.Identifier };
        }

        public virtual IComplexResult CreateComplexResult(ResultDescription description, System.Numerics.Complex value)
        {
            return new ComplexResult(value, description) { Identifier = this.Identifier };
        }

        /// <summary>
        /// Virtual like the other factories, so a derived result can change how related results are
        /// built while keeping the same Identifier.
        /// </summary>
        public virtual ISpectrumResult CreateSpectrumResult(ResultDescription description, Spectrum value)
        {
            return new SpectrumResult(value, description) { Identifier = this.Identifier };
        }

        public virtual IStringResult CreateStringResult(ResultDescription resultDescription, string value)
        {
            return new StringResult(value, resultDescription) {Identifier = Identifier};
        }

        public virtual ISpectrumArrayResult CreateSpectrumArrayResult(ResultDescription description,
            SpectrumCollection value)
        {
            return new SpectrumArrayResult(value, description) {Identifier = Identifier};
        }

        public virtual ITrendResult CreateTrendResult(ResultDescription description, Trend value)
        {
            return new TrendResult(value, description) {Identifier = Identifier};
        }
    }
}
