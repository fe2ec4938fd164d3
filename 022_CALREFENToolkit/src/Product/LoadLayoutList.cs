/*
 * A typed collection of LoadLayout items, serialized as LoadLayoutList in both data contract and
 * XML forms.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using JetBrains.Annotations;

using CALREFEN.Common.Data;
using CALREFEN.Driver.Data.PositioningSystem;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// List of load layouts over loads and data acquisitions.
	/// </summary>
	[UsedImplicitly]
	[CollectionDataContract(Name = "LoadLayoutList")]
	[XmlRoot("LoadLayoutList")]
	public class LoadLayoutList : ComponentCollection<LoadLayout>
	{
		public LoadLayoutList()
		{
		}

		/// <summary>
		/// Hands the given items to the base collection constructor.
		/// </summary>
		public LoadLayoutList(IEnumerable<LoadLayout> items) : base(items)
		{
		}
	}
}
