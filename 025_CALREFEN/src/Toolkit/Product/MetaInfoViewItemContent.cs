/*
 * Lists what a meta information view item can show: load id, absolute X, X or Y position, or
 * custom content, each tied to description and short-name resource keys.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Defines the content that is shown by a meta information view item.
	/// </summary>
	public enum MetaInfoViewItemContent
	{
		/// <summary>
		/// LoadId is zero, the value an unset setting holds.
		/// </summary>
		[Description("MetaInfoViewItemContent_LoadId")]
		[ShortName("MetaInfoViewItemContent_LoadId_Short")]
		LoadId = 0,

		[Description("MetaInfoViewItemContent_AbsoluteXPosition")]
		[ShortName("MetaInfoViewItemContent_AbsoluteXPosition_Short")]
		AbsoluteXPosition = 1,

		[Description("MetaInfoViewItemContent_XPosition")]
		[ShortName("MetaInfoViewItemContent_XPosition_Short")]
		XPosition = 2,

		[Description("MetaInfoViewItemContent_YPosition")]
		[ShortName("MetaInfoViewItemContent_YPosition_Short")]
		YPosition = 3,

		[Description("MetaInfoViewItemContent_Custom")]
		[ShortName("MetaInfoViewItemContent_Custom_Short")]
		Custom = 4,
	}
}
