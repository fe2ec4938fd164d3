/*
 * Carries the newest result for a meta information view; it stays null until assigned.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Runtime.Serialization;
    using CALREFEN.Math.Calculation;

    [DataContract]
    public class MetaInfoViewItemData
    {
        [DataMember]
        public IResult NewestResult { get; set; }
    }
}
