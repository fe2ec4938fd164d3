/*
 * Chooses what a meta info view item shows: the load id, an absolute or relative X position, a Y
 * position, or custom content. Members take values 0 to 4 in order.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	public enum MetaInfoViewItemContent
	{
		[Description("MetaInfoViewItemContent_LoadId")]
		[ShortName("MetaInfoViewItemContent_LoadId_Short")]
		LoadId,
		[Description("MetaInfoViewItemContent_AbsoluteXPosition")]
		[ShortName("MetaInfoViewItemContent_AbsoluteXPosition_Short")]
		AbsoluteXPosition,
		[Description("MetaInfoViewItemContent_XPosition")]
		[ShortName("MetaInfoViewItemContent_XPosition_Short")]
		XPosition,
		[Description("MetaInfoViewItemContent_YPosition")]
		[ShortName("MetaInfoViewItemContent_YPosition_Short")]
		YPosition,
		/// <summary>
		/// Custom is 4, and its alias shares that value, so ToString on 4 may return either name.
		/// Compare values, not names.
		/// </summary>
		[Description("MetaInfoViewItemContent_Custom")]
		[ShortName("MetaInfoViewItemContent_Custom_Short")]
		Custom,
		// The meta info view item names it so.
		CustomTemplate = Custom
	}
}
