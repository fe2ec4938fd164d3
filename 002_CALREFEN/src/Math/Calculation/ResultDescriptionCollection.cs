/*
 * Holds result descriptions as a collection serialized under its own type name for both
 * data-contract and XML serialization. It can copy itself: Clone builds a new collection in which
 * each element is the result of that element's own Clone call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.IO;
using CALREFEN.IO.Grams;
using CALREFEN.Math.Interpolation;

namespace CALREFEN.Math.Calculation {
	[CollectionDataContract(Name = nameof(ResultDescriptionCollection))]
	[XmlRoot(nameof(ResultDescriptionCollection))]
	public class ResultDescriptionCollection: ComponentCollection<ResultDescription>, ICloneable<ResultDescriptionCollection> {
		public ResultDescriptionCollection() { }
		public ResultDescriptionCollection(IEnumerable<ResultDescription> results) : base(results) { }

		/// <summary>
		/// An empty collection gives an empty copy. The order of the elements is kept because
		/// Select enumerates them in sequence.
		/// </summary>
		public ResultDescriptionCollection Clone() => new ResultDescriptionCollection(this.Select(x => x.Clone()));
		object ICloneable.Clone() => Clone();
	}
}
