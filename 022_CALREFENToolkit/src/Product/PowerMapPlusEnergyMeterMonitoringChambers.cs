#nullable disable

namespace CALREFEN.Toolkit.Product
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;
	using CALREFEN.Common.Data;

	/// <summary>
	/// Named pattern-sequence selection for a chamber. SelectedPatternSequence is a free string;
	/// nothing here ties it to an entry in PatternSequences.
	/// </summary>
	[Serializable]
	[DataContract]
	[SuppressMessage("ReSharper", "StyleCop.SA1201")]
	[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
	public class ChamberPatternSetting
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ChamberPatternSetting" /> class.
		/// </summary>
		public ChamberPatternSetting()
		{
			// XmlSerializer runs this constructor, so the list is non-null after XML loading.
			// DataContractSerializer does not run constructors, so PatternSequences can still be
			// null after data contract loading if the member is absent.
			this.PatternSequences = new PatternSequenceList();
		}
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[XmlElement("Name")] 
		[DataMember] 
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the pattern sequences.
		/// </summary>
		/// <value>The pattern sequences.</value>
		[XmlElement("PatternSequences")]
		[DataMember]
		public PatternSequenceList PatternSequences { get; set; }

		/// <summary>
		/// Gets or sets the selected pattern sequence.
		/// </summary>
		/// <value>The selected pattern sequence.</value>
		[XmlElement("SelectedPatternSequence")]
		[DataMember]
		public string SelectedPatternSequence { get; set; }
    }

	/// <summary>
	/// Pins both the data contract name and the XML root name, so renaming the class leaves stored
	/// lists readable.
	/// </summary>
	[CollectionDataContract(Name = "ChamberPatternSettingList")]
	[XmlRoot("ChamberPatternSettingList")]
	public class ChamberPatternSettingList : ComponentCollection<ChamberPatternSetting>
	{
	}
}
