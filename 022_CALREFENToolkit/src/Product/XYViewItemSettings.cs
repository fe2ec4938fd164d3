using Newtonsoft.Json;
using System.Runtime.Serialization;
using System;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	///   xy View Item Settings.
	/// </summary>
	/// <seealso cref="CALREFEN.Toolkit.Product.ViewItemSettingBase" />
	[DataContract]
	public class XYViewItemSettings : ViewItemSettingBase, ICloneable<XYViewItemSettings>
	{
	  public XYViewItemSettings() : base()
		{
		}

		/// <summary>
		///   Clones this instance.
		/// </summary>
		/// <returns>ViewItemSettingBase.</returns>
		public override ViewItemSettingBase Clone() 
		{
			// This settings type carries no state of its own, so a fresh instance serves as a
			// copy.
			return new XYViewItemSettings();
		}
		/// <summary>
		/// The typed clone relies on the override above always returning an XYViewItemSettings.
		/// </summary>
		XYViewItemSettings ICloneable<XYViewItemSettings>.Clone()
		{
			return (XYViewItemSettings)Clone();
		}
	}
}
