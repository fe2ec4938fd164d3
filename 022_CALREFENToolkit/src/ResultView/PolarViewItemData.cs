/*
 * Wraps a single complex result so a polar view can receive it as one serializable data contract
 * object.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Runtime.Serialization;
    using CALREFEN.Math.Calculation;

    [DataContract]
    public class PolarViewItemData
    {
        [DataMember]
        public IComplexResult Result { get; set; }

        public PolarViewItemData(IComplexResult result)
        {
            this.Result = result;
        }
    }
}
