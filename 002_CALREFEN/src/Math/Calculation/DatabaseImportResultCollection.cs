using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// Collection class for DatabaseImportResult
	/// </summary>
	[CollectionDataContract(Name="DatabaseImportResultCollection")]
	[XmlRoot("DatabaseImportResultCollection")]
	public class DatabaseImportResultCollection : ComponentCollection<DatabaseImportResult>, ICloneable<DatabaseImportResultCollection>
	{
		/// <summary>
		/// Creates a new instance of a collection of DatabaseImportResult
		/// </summary>
		public DatabaseImportResultCollection()
		{
		}

		/// <summary>
		/// Creates a new instance of a collection of DatabaseImportResult with pre-filled items
		/// </summary>
		/// <param name="items"></param>
		private DatabaseImportResultCollection(IEnumerable<DatabaseImportResult> items)
			: base(items)
		{
		}
		
		/// <summary>
		/// Clones the instances items
		/// </summary>
		/// <returns></returns>
		public DatabaseImportResultCollection Clone()
		{
			// Every item is cloned, so the new collection shares no items with this one. The
			// private constructor fills it from the cloned sequence.
			return new DatabaseImportResultCollection(this.Select(x=>x.Clone()));
		}
		
		/// <summary>
		/// The untyped ICloneable call returns the same deep copy.
		/// </summary>
		object System.ICloneable.Clone()
		{
			return Clone();
		}
	} // DatabaseImportResultCollection
}
