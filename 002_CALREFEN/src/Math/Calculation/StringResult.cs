/*
 * Wraps a string as a calculation result; the constructors forward to ResultBase, and ResultType
 * is always Text.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    [DataContract]
    public class StringResult : ResultBase<string>, IStringResult
    {
        #region Constructors

        public StringResult(string value)
            : base(value)
        {
        }

        public StringResult(string value, ResultDescription description)
            : base(value, description)
        {
        }

        public StringResult(string value, ToleranceLevel error)
            : base(value, error)
        {

        }

        public StringResult(string value, ResultDescription description, ToleranceLevel error)
            : base(value, description, error)
        {
        }

        #endregion
        public override ResultType ResultType
        {
            get { return ResultType.Text; }
        }
    }
}
