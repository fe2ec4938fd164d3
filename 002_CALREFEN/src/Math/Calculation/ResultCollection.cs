/*
 * A collection of results that also tracks the highest tolerance level added, plus a list of named
 * sources. Lookups find the first result by label, by ResultID, or by a name or ID together with
 * Identifier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;

namespace CALREFEN.Math.Calculation
{
    [Serializable]
    [CollectionDataContract]
    public class ResultCollection : Collection<IResult>
    {
        public ResultCollection()
        {
            // The collection starts at ToGetError with an empty source list before any result is
            // added.
            this.Error = ToleranceLevel.ToGetError;
            this.Sources = new List<NamedSource>();
        }

        public ResultCollection(params IResult[] results) : this()
        {
            foreach (var result in results)
                Add(result);
        }        

        public ResultCollection(IEnumerable<IResult> results) : this()
        {
            foreach (var result in results)
                Add(result);
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so Error is set here again. The given
        /// source list is stored as it is, not copied.
        /// </summary>
        public ResultCollection(IList<NamedSource> sources)
        {
            this.Error = ToleranceLevel.ToGetError;
            this.Sources = sources;
        }

        public IList<NamedSource> Sources { get; private set; }

        public ToleranceLevel Error { get; private set; }

        public new void Add(IResult result)
        {
            base.Add(result);
            // Error only ever rises. It keeps the greatest level added, in ToleranceLevel's enum
            // order, and nothing in this class lowers it.
            if (result.Error > Error)
                Error = result.Error;
        }

        public void AddRange(IEnumerable<IResult> results)
        {
            foreach (var result in results)
                Add(result);
        }

        public IResult this[string name]
        {
            // Compares with string Equals, so the match is case-sensitive and ordinal.
            get { return this.FirstOrDefault(result => result.Info.ResultLabel.Equals(name)); }
        }

        public IResult this[Guid resultId]
        {
            get { return this.FirstOrDefault(result => result.Info.ResultID.Equals(resultId)); }
        }

        public IResult GetResult(string name)
        {
            return this[name];
        }

        public IResult GetResult(string name, Object identifier)
        {
            // Unlike the one-argument overload, this one matches ProcessControllerName, not the
            // result label. Identifier is a UInt64 compared with Equals(object).
            return this.FirstOrDefault(result => result.ProcessControllerName.Equals(name) && result.Identifier.Equals(identifier));
        }

        public IResult GetResult(Guid resultId, Object identifier)
        {
            return this.FirstOrDefault(result => result.Info.ResultID.Equals(resultId) && result.Identifier.Equals(identifier));
        }

        public bool Contains(Guid resultId, Object identifier)
        {
            // Uses the same test as GetResult(Guid, Object).
            return this.Any(result => result.Info.ResultID.Equals(resultId) && result.Identifier.Equals(identifier));
        }
    }
}
