using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.Common
{
	public interface IPropertyCollection : IEnumerable<Property>
	{
		/// <summary>
		/// Returns true if this collection contains the passed property's name, and if the property's type match.
		/// (If the name matches, but not the type the function will return false.)
		/// </summary>
		bool Contains(Property property);

		/// <summary>
		/// Returns true if the property collection contains the passed 'name'.
		/// </summary>
		bool Contains(string name);

		/// <summary>
		/// Returns the count of properties in this collection.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// An int argument picks this positional indexer rather than the name lookup.
		/// </summary>
		Property this[int index] { get; }

		/// <summary>
		/// Looks a property up by name. An int literal never reaches this overload.
		/// </summary>
		Property this[string name] { get; }
	}
}
