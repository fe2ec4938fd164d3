/*
 * Keeps layer definitions in a ComponentCollection and copies the whole set, cloning each element
 * with FilmLayerDefinition.Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation.Film
{
    [CollectionDataContract(Name = "FilmLayerDefinitionCollection")]
    [XmlRoot("FilmLayerDefinitionCollection")]
    public class FilmLayerDefinitionCollection : ComponentCollection<FilmLayerDefinition>, ICloneable<FilmLayerDefinitionCollection>, ICloneable
    {
        public FilmLayerDefinitionCollection()
        {
        }

        /// <summary>
        /// Reachable only from Clone; it hands the cloned items to the base constructor.
        /// </summary>
        private FilmLayerDefinitionCollection(IEnumerable<FilmLayerDefinition> items)
            : base(items)
        {
        }

        public FilmLayerDefinitionCollection Clone()
        {
            // The result holds new definition objects, though each copy still shares its members'
            // referenced objects with its original.
            return new FilmLayerDefinitionCollection(this.Select(x => x.Clone()));
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
