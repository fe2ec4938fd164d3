/*
 * Holds five flag arrays describing a result for the result selector: invalid, warning, error, and
 * load ends of even and of uneven runs. All of them are sized to one resolution chosen by the
 * caller.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ResultSelectorViewItemResultDetailsData
    {
        [DataMember]
        public int Resolution { get; set; }

        [DataMember]
        public bool[] Invalids { get; set; }

        [DataMember]
        public bool[] Warnings { get; set; }

        [DataMember]
        public bool[] Errors { get; set; }

        [DataMember]
        public bool[] EvenRunsLoadEnds { get; set; }

        [DataMember]
        public bool[] UnevenRunsLoadEnds { get; set; }

        /// <summary>
        /// A resolution of 0 gives empty arrays; a negative one makes the array creation throw an
        /// OverflowException.
        /// </summary>
        public ResultSelectorViewItemResultDetailsData(int resolution)
        {
            this.Resolution = resolution;
            this.Invalids = new bool[resolution];
            this.Warnings = new bool[resolution];
            this.Errors = new bool[resolution];
            this.EvenRunsLoadEnds = new bool[resolution];
            this.UnevenRunsLoadEnds = new bool[resolution];
        }
    }
}
