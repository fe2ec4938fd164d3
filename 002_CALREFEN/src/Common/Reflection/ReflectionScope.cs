using System;

namespace CALREFEN.Common.Reflection
{
	/// <summary>
	/// Defines the scope of a search with respect to the available part types.
	/// </summary>
	[Flags]
	public enum ReflectionScope
	{
		/// <summary>
		/// No part type included into search scope.
		/// </summary>
		None = 0,

		/// <summary>
		/// Setting part type included into search scope.
		/// </summary>
		Setting = (1 << 0),

		/// <summary>
		/// Result part type included into search scope.
		/// </summary>
		Result = (1 << 1),

		/// <summary>
		/// Calculation part type included into search scope.
		/// </summary>
		Calculation = (1 << 2),

		/// <summary>
		/// Action part type included into search scope.
		/// </summary>
		Action = (1 << 3),

		/// <summary>
		/// All part types included into search scope.
		/// </summary>
		All = (Setting | Result | Calculation | Action)
	}
}
