using System.Runtime.Serialization;
using System.Xml.Serialization;
using System;
using CALREFEN.Common;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// a definition for external search
	/// </summary>
	[Serializable]
	[DataContract(Name="DatabaseImportResult")]
	public class DatabaseImportResult : ICloneable<DatabaseImportResult>
	{
		
		/// <summary>
		/// the name of this
		/// </summary>
		[DataMember(Name = "Name")]
		[XmlElement("Name")]
		public string Name { get; set; }
		
		
		
		/// <summary>
		/// the source of this
		/// </summary>
		[DataMember(Name = "Source")]
		[XmlElement("Source")]
		public string Source { get; set; }
		
		
		/// <summary>
		/// Both members are strings, so copying the references is enough for an independent copy.
		/// </summary>
		public DatabaseImportResult Clone()
		{
			return new DatabaseImportResult
			{
				Name = Name,
				Source = Source,
			};
		}
		
		/// <summary>
		/// The untyped ICloneable call goes to the typed copy.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}
	} // DatabaseImportResult
}
