using System;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// Calculation attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CalculationAttribute : Attribute
	{
		/// <summary>
		/// Creates an instance of the resource
		/// </summary>
		public CalculationAttribute(string calculationType, string category)
		{
			// IsNullOrWhiteSpace already covers null; empty or blank strings throw as well.
			if(calculationType == null || string.IsNullOrWhiteSpace(calculationType))
				throw new ArgumentNullException("calculationType");
			if (category == null || string.IsNullOrWhiteSpace(category))
				throw new ArgumentNullException("category");

			CalculationType = calculationType;
			Category = category;
			// Importance has only a getter, so every instance keeps 0.
			Importance = 0;
		}
		/// <summary>
		/// Gets the calculationType as string.
		/// </summary>
		public string CalculationType { get; }
		/// <summary>
		/// Gets the category.
		/// </summary>
		public string Category { get; }
		/// <summary>
		/// Gets or set the runtime type of the calculation.
		/// </summary>
		public Type RuntimeType { get; set; }
		/// <summary>
		/// Gets the the importance.
		/// </summary>
		public int Importance { get; }
	}
}
