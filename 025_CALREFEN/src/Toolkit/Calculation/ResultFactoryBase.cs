/*
 * Builds typed result objects from a result description and a raw value, choosing the result class
 * by the description's ResultType. Subclasses supply the group info.
 */
using System.Numerics;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Calculation
{
    public abstract class ResultFactoryBase : IResultFactory
    {
        public abstract GroupInfoBase CreateGroupInfoFromResult(IResult result);

        /// <summary>
        /// Null unless overridden. CalculationService uses it as the group for results built from
        /// constant inputs.
        /// </summary>
        public virtual GroupInfoBase DefaultGroupInfo => null;

        public virtual IResult CreateResult(GroupInfoBase groupInfo, ulong identifier, ResultDescription resultDescription, object value)
        {
            // The value must already be of the matching type; for example, a boxed int passed for
            // Double fails the unboxing cast with InvalidCastException. Types not listed throw
            // CalculationException.
            switch (resultDescription.ResultType)
            {
                case ResultType.Double:
                    return new DoubleResult((double)value, resultDescription) { Identifier = identifier };

                case ResultType.Complex:
                    return new ComplexResult((Complex)value, resultDescription) { Identifier = identifier };

                case ResultType.Spectrum:
                    return new SpectrumResult((Spectrum)value, resultDescription) { Identifier = identifier };

                case ResultType.SpectrumCollection:
                    return new SpectrumArrayResult((SpectrumCollection)value, resultDescription) { Identifier = identifier };

                case ResultType.String:
                    return new StringResult((string)value, resultDescription) { Identifier = identifier };
            }

            throw new CalculationException("Unsupported result type {0}", resultDescription.ResultType);
        }
    }
}
