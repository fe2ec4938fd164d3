using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver.Constants;
using System;

namespace CALREFEN.Driver.Data.Drivers
{
	/// <summary>
	/// This driver implements the standard CIE L*a*b* and additional value calculation.
	/// </summary>
	public partial class OptoNumericalIntegration : BaseDriver, INumericalIntegrationDriver
	{
		#region Properties

		/// <summary>
		/// Gets the schema name for INumericalIntegrationDriver.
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
		/// Gets the xml schema namespace for INumericalIntegrationDriver.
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
