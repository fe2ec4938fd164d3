/*
 * Wraps a single Spectrum as a calculation result, forwarding constructor arguments to ResultBase
 * and reporting ResultType.Spectrum. SetTimeStamp lets callers overwrite the TimeStamp inherited
 * from ResultBase after construction.
 */
using System;
using CALREFEN.Common.Data;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Math.Calculation
{
    [Serializable]
    [DataContract]
    [ReflectionKnownType]
    public class SpectrumResult : ResultBase<Spectrum>, ISpectrumResult
    {
        /// <summary>
        /// Uses ResultBase's parameterless constructor, so no spectrum is set.
        /// </summary>
        public SpectrumResult()
        {
            
        }

        public SpectrumResult(Spectrum value)
            : base(value)
        {
        }

        public SpectrumResult(Spectrum value, ResultDescription description)
            : base(value, description)
        {
        }

        public SpectrumResult(Spectrum value, ToleranceLevel error)
            : base(value, error)
        {

        }

        public SpectrumResult(Spectrum value, ResultDescription description, ToleranceLevel error)
            : base(value, description, error)
        {
        }
        public override ResultType ResultType
        {
            get
            {
                return ResultType.Spectrum;
            }
        }

        public void SetTimeStamp(DateTime timeStamp)
        {
            TimeStamp = timeStamp;
        }
    }
}
