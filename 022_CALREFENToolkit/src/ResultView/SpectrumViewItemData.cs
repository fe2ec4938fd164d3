/*
 * Carries the results shown in a spectrum view together with results that annotate them and
 * results taken from additional points, each list stored as passed.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using CALREFEN.Math.Calculation;

    [DataContract]
    public class SpectrumViewItemData
    {
        [DataMember]
        public List<IResult> Results { get; set; }

        [DataMember]
        public List<IResult> AnnotatingResults { get; set; }

        [DataMember]
        public List<IResult> ResultsFromAdditionalPoints { get; set; }

        public SpectrumViewItemData(List<IResult> results, List<IResult> annotatingResults, List<IResult> resultsFromAdditionalPoints)
        {
            this.Results = results;
            this.AnnotatingResults = annotatingResults;
            this.ResultsFromAdditionalPoints = resultsFromAdditionalPoints;
        }
    }
}
