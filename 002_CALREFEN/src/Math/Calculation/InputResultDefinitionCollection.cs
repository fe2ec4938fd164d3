/*
 * Keeps a list of input result definitions that can be found by result label. Label lookup,
 * Contains and Remove all go through the string indexer, which returns the first match. Clone
 * builds a new collection of cloned items. The two dynamic-collection properties are serialized
 * data members next to the items.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Calculation
{
    [CollectionDataContract(Name = "InputResultDefinitionCollection", ItemName = "Input")]
    [XmlRoot("InputResultDefinitionCollection")]
    public class InputResultDefinitionCollection : ComponentCollection<InputResultDefinition>,  ICloneable<InputResultDefinitionCollection>
    {
        [DataMember]
        public bool IsDynamicCollection { get; set; }

        [DataMember]
        public ResultType[] PossibleResultTypesForDynamicCollection { get; set; }

        public InputResultDefinition this[string resultLabel]
        {
            // This is a linear scan, so with duplicate labels only the first is returned, and a
            // missing label gives null rather than throwing.
            get { return this.FirstOrDefault(x => x.ResultLabel == resultLabel); }
        }

        public bool Contains(string resultLabel)
        {
            return this[resultLabel] != null;
        }

        public void Remove(string resultLabel)
        {
            // Only the first entry with this label is removed; any later duplicates stay in the
            // list.
            var t = this[resultLabel];
            if (t == null) 
                return;
            // The argument is an InputResultDefinition, so overload resolution picks the inherited
            // item Remove rather than calling this method again.
            this.Remove(t);
        }

        public InputResultDefinitionCollection Clone()
        {
            var newColl = new InputResultDefinitionCollection();
            // Walking the enumerator by hand does the same as a foreach: each item is cloned in
            // order and added to the new collection.
            using(var enumerator=this.GetEnumerator())
                while (enumerator.MoveNext())
                {
                    var inputResultDefinition = enumerator.Current;
                    newColl.Add(inputResultDefinition.Clone());
                }
            return newColl;
        }


        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
