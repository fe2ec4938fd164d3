/*
 * Wraps a single double result so it can be passed to a view as one serializable data contract
 * object.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Runtime.Serialization;
    using CALREFEN.Math.Calculation;

    [DataContract]
    public class DoubleViewItemData
    {
        [DataMember]
        public IDoubleResult Result { get; set; }

        public DoubleViewItemData(IDoubleResult result)
        {
            this.Result = result;
        }
    }
}
