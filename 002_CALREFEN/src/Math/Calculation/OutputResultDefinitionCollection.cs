/*
 * Holds a list of output result definitions that can be found by the ResultLabel of each entry's
 * Output. The string indexer is the single lookup used by Contains and Remove. Clone makes a deep
 * copy by cloning each definition in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
    [CollectionDataContract(Name = "OutputResultDefinitionCollection", ItemName = "Output")]
    [XmlRoot("OutputResultDefinitionCollection")]
    public class OutputResultDefinitionCollection : ComponentCollection<OutputResultDefinition>, ICloneable<OutputResultDefinitionCollection>
    {
        public OutputResultDefinitionCollection()
        {            
        }

        /// <summary>
        /// Passes the given definitions to the ComponentCollection base; the indexer and Clone work
        /// the same on a collection built this way.
        /// </summary>
        public OutputResultDefinitionCollection(IEnumerable<OutputResultDefinition> components) : base(components)
        {

        }

        public OutputResultDefinition this[string resultLabel]
        {
            // Entries whose Output is null are skipped by any label lookup, including Contains and Remove.
            get { return this.FirstOrDefault(x => x.Output != null && x.Output.ResultLabel == resultLabel); }
        }

        public bool Contains(string resultLabel)
        {
            return this[resultLabel]!=null;
        }

        public void Remove(string resultLabel)
        {
            // With duplicate labels only the first matching entry is removed, and a missing label
            // is ignored without an error.
            var t = this[resultLabel];
            if (t==null) 
                return;
            // Overload resolution binds this to the inherited item Remove, because t is an
            // OutputResultDefinition and not a string.
            this.Remove(t);
        }

        /// <summary>
        /// Deep copy; items without Output are copied as well.
        /// </summary>
        public OutputResultDefinitionCollection Clone()
        {
            var newColl = new OutputResultDefinitionCollection();
            // The copy keeps the original order, so any positional lookups give the same answer on
            // the copy.
            foreach (var outputResultDefinition in this)
                newColl.Add(outputResultDefinition.Clone());
            return newColl;
        }


        object ICloneable.Clone()
        {
            return this.Clone();
        }

    }
}
