/*
 * Carries all result descriptions and, separately, those with results available. With no
 * constructor, both lists are null until assigned.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using CALREFEN.Math.Calculation;

    [DataContract]
    public class ResultSelectorViewItemData
    {
        [DataMember]
        public List<ResultDescription> ResultDescriptions { get; set; }

        [DataMember]
        public List<ResultDescription> ResultDescriptionsWithResultsAvailable { get; set; }
    }
}
