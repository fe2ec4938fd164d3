using System;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
	/// <summary>
	/// Base factory for typed results. Subclasses must supply the group-info conversion and may
	/// override result creation for extra result types.
	/// </summary>
	public abstract class ResultFactoryBase : IResultFactory
	{
		#region IResultFactory implementation

		/// <summary>
		/// Convert result to GroupInfoBase object
		/// </summary>
		public abstract GroupInfoBase CreateGroupInfoFromResult( IResult result );

		/// <summary>
		/// Get default unit group used to add to calculation input
		/// 
		/// May return null if no default group is defined.
		/// </summary>
		public virtual GroupInfoBase DefaultGroupInfo => null;

		/// <summary>
		/// Create a result based on values and properties from result description	
		/// </summary>
		public virtual IResult CreateResult( GroupInfoBase groupInfo, ulong identifier, ResultDescription resultDescription, object value )
		{
			// The value is cast to the CLR type matching the description's result type, so a value
			// of any other type throws InvalidCastException, and a null value passed for Double or
			// Complex throws as well.
			switch ( resultDescription.ResultType )
			{
				case ResultType.Double:
					return new DoubleResult( ( double )value, resultDescription )
					       {
						       Identifier = identifier,
					       };

				case ResultType.Complex:
					return new ComplexResult( ( System.Numerics.Complex )value, resultDescription )
					       {
						       Identifier = identifier,
					       };

				case ResultType.Spectrum:
					return new SpectrumResult( ( Common.Data.Spectrum )value, resultDescription )
					       {
						       Identifier = identifier
					       };

				case ResultType.SpectrumArray:
					return new SpectrumArrayResult( ( Common.Data.SpectrumCollection )value, resultDescription )
					       {
						       Identifier = identifier,
					       };

				case ResultType.String:
					return new StringResult( ( string )value, resultDescription )
					       {
						       Identifier = identifier
					       };

				// Any result type without a case here is rejected, so a new ResultType needs its
				// own case or an override of this method.
				default:
					throw new CalculationException( "Unsupported result type {0}", resultDescription.ResultType );
			}
		}

		#endregion
	}
}
