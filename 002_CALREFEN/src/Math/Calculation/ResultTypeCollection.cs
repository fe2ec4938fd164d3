/*
 * A collection of ResultType values serialized as a data contract. It carries a reflection
 * known-type attribute scoped to the assembly, with an empty type array. Its constructors create
 * an empty list or fill it from any sequence or from a params array.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Math.Calculation {
	[CollectionDataContract]
	[ReflectionKnownType(ReflectionScope.Assembly, new Type[0])]

	public class ResultTypeCollection : ComponentCollection<ResultType> {
		public ResultTypeCollection() {
		}

		public ResultTypeCollection(System.Collections.Generic.IEnumerable<ResultType> elements) : base(elements) {
		}

		public ResultTypeCollection(params ResultType[] types) : base(types) {
		}
	}
}
