/*
 * Wraps a SpectrumCollection as a calculation result. Each constructor passes its arguments to
 * ResultBase unchanged, and ResultType always reports SpectrumArray, which lets consumers tell
 * this result kind apart from the others.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Math.Calculation
{
    [DataContract]
    [ReflectionKnownType]
    public class SpectrumArrayResult : ResultBase<SpectrumCollection>, ISpectrumArrayResult
    {
        #region Constructors

        public SpectrumArrayResult(SpectrumCollection value)
            : base(value)
        {
        }

        public SpectrumArrayResult(SpectrumCollection value, ResultDescription description)
            : base(value, description)
        {
        }

        public SpectrumArrayResult(SpectrumCollection value, ToleranceLevel error)
            : base(value, error)
        {

        }

        public SpectrumArrayResult(SpectrumCollection value, ResultDescription description, ToleranceLevel error)
            : base(value, description, error)
        {
        }

        #endregion
        /// <summary>
        /// The same value for every instance, whatever the collection holds.
        /// </summary>
        public override ResultType ResultType
        {
            get
            {
                return ResultType.SpectrumArray;
            }
        }
    }
}
