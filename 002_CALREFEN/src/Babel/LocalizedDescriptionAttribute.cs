using System;
using System.ComponentModel;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Babel
{
	/// <summary>
	/// Behaves like DescriptionAttribute but will attempt to localize the description.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		public LocalizedDescriptionAttribute(string description) : base(description) { }

		/// <summary>
		/// Description will either be a string, or a hex value representing the resource table id.
		/// </summary>
		public string UnlocalizedDescription => DescriptionValue;

		/// <summary>
		/// Translated again on every read. UnlocalizedDescription returns the raw value.
		/// </summary>
		public override string Description => DescriptionValue.Localize();
	}
}
