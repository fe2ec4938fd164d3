using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using System;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.Data.Drivers
{
	/// <summary>
	/// This driver integrates the spectrum to a single value using an native algorithm.
	/// </summary>
	public partial class MathNetManagedSpectralIntegration : CALREFEN.Driver.Data.Drivers.BaseDriver, ISpectralIntegrationDriver
	{
		#region Properties

		/// <summary>
		/// Gets the schema name for ISpectralIntegrationDriver.
		/// </summary>
		public static String SchemaName 
		{
			// Returns an empty name, so this driver declares no XML schema.
			get 
			{ 
				// Code that reads this name must accept an empty value.
				return String.Empty;
			}
		}

		/// <summary>
		/// Gets the xml schema namespace for ISpectralIntegrationDriver.
		/// </summary>
		public static String SchemaNamespace 
		{ 
			// Returns an empty namespace, matching the empty SchemaName.
			get 
			{ 
				// Code that reads this namespace must accept an empty value.
				return String.Empty; 
			} 
		}

		#endregion
	}
}
