using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Defines the shape of a point in a mapped view.
	/// </summary>
	public enum MappedViewPointShape
	{
		/// <summary>
		/// The attribute values are resource keys. None means no point marker is drawn.
		/// </summary>
		[Description("MappedViewPointShape_None")]
		None = 0,

		[Description("MappedViewPointShape_Circle")]
		Circle = 1,

		[Description("MappedViewPointShape_Diamond")]
		Diamond = 2,

		[Description("MappedViewPointShape_Square")]
		Square = 3,

		[Description("MappedViewPointShape_Triangle")]
		Triangle = 4,

		[Description("MappedViewPointShape_Cross")]
		Cross = 5,

		[Description("MappedViewPointShape_Plus")]
		Plus = 6,
	}
}
