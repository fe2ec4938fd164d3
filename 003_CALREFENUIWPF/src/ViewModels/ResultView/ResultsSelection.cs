/*
 * Holds a chosen list of result descriptions with an optional result graph and compares selections
 * by content. Equals, GetHashCode and the == and != operators agree. Two selections built from
 * different lists with the same elements in the same order, and an equal graph, therefore count as
 * equal.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultsSelection : System.IEquatable<ResultsSelection>
    {
        public bool IsSingleSelection => Results.Count == 1;
        /// <summary>
        /// First throws on an empty list, so check IsSingleSelection or Results.Count before
        /// reading Result.
        /// </summary>
        public ResultDescription Result => Results.First();
        public List<ResultDescription> Results { get; private set; }
        public ResultGraph ResultGraph { get; private set; }

        public ResultsSelection(List<ResultDescription> results, ResultGraph resultGraph = null)
        {
            Results = results;
            ResultGraph = resultGraph;
        }

        public bool Equals(ResultsSelection other)
        {

            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Order matters: [a, b] equals another list [a, b] but not [b, a]. Two null lists
            // compare equal through ReferenceEquals.
            return (ReferenceEquals(Results, other.Results) || Results != null && other.Results != null && Results.SequenceEqual(other.Results)) && Equals(ResultGraph, other.ResultGraph);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a derived instance never equals a base one.
            if (obj.GetType() != GetType()) return false;
            return Equals((ResultsSelection) obj);
        }

        /// <summary>
        /// The hash combines the hashes of the list's elements, matching Equals, which compares the contents.
        /// </summary>
        public override int GetHashCode() => unchecked(((Results != null ? Results.Aggregate(17, (h, r) => unchecked(h * 31 + (r != null ? r.GetHashCode() : 0))) : 0) * 397) ^ (ResultGraph != null ? ResultGraph.GetHashCode() : 0));

        /// <summary>
        /// object.Equals returns true for two nulls and false when only one is null; otherwise it
        /// calls Equals.
        /// </summary>
        public static bool operator ==(ResultsSelection left, ResultsSelection right) => object.Equals(left, right);

        public static bool operator !=(ResultsSelection left, ResultsSelection right) => !object.Equals(left, right);
    }
}
