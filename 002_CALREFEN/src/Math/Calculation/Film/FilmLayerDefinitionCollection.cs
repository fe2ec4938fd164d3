/*
 * Holds a serializable list of film layer definitions and can copy it item by item.
 */
using LiteDB;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Calculation.Film
{
    [CollectionDataContract(Name = "FilmLayerDefinitionCollection")]
    [XmlRoot("FilmLayerDefinitionCollection")]
    public class FilmLayerDefinitionCollection : ComponentCollection<FilmLayerDefinition>, ICloneable<FilmLayerDefinitionCollection>, System.ICloneable
    {
        /// <summary>
        /// XML serialization needs a public parameterless constructor to create the collection.
        /// </summary>
        public FilmLayerDefinitionCollection() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilmLayerDefinitionCollection"/> class.
        /// </summary>
        /// <param name="items">Items.</param>
        private FilmLayerDefinitionCollection(IEnumerable<FilmLayerDefinition> items) : base(items)
        {
        }

        public FilmLayerDefinitionCollection Clone()
        {
            // Each definition is copied with its own Clone, so the new collection holds new
            // definition objects, passed in through the private constructor.
            return new FilmLayerDefinitionCollection(this.Select(x => x.Clone()));
        }

        /// <summary>
        /// Forwards to the typed Clone, so both Clone calls give the same result.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
