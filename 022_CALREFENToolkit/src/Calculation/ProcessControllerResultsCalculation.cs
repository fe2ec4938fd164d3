/*
 * Exposes the output result definitions of one process controller as this calculation's outputs.
 * The ProcessControllerName option selects the controller. On refresh it builds a temporary
 * product with a single container that carries the DeviceConfigurations option, and resolves the
 * active profiles' unit parameters against it. It then asks the controller for its output
 * definitions and adds clones of them under this calculation's name. OnCalculate yields an empty
 * collection, so these outputs describe results rather than compute them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Process;

namespace CALREFEN.Toolkit.Calculation
{
	/// <summary>
	/// Calculation that returns all results produced by a specific process controller
	/// </summary>
	[Calculation( "Measurement", "Measurement" )]
	public class ProcessControllerResultsCalculation : CalculationBase
	{
		public class PropertyNames
		{
			public const string ProcessControllerName = "ProcessControllerName";
         public const string DeviceConfigurations = "DeviceConfigurations";
		}

		protected override bool OnInit()
		{
			return true;
		}

		protected override void OnDeInit()
		{
		}

		protected override ModelCheckResult[] OnRefresh()
		{
			var numericErrors = new List<ModelCheckResult>();

			var applicationController = ApplicationControllerBase.Current;
			// Without an application controller, Outputs are left as they were and an empty check
			// array is returned.
			if( applicationController == null )
			{
				Logger.Warning( "ProcessControllerResultsCalculation.OnRefresh called before application controller was created" );
				return numericErrors.ToArray();
			}

			Outputs.Clear();

			// "EMPTY" marks an unset option, and it also keeps the not-found warning below silent
			// when no name was configured.
			var pcName = Options.Contains( PropertyNames.ProcessControllerName ) ? Options[PropertyNames.ProcessControllerName].Value : "EMPTY";
			var pc = applicationController.ProcessControllers.FirstOrDefault( x => x.Name.Equals( pcName ) );

			var deviceConfigurations = Options.Contains( PropertyNames.DeviceConfigurations ) ? (DeviceConfigurationList)Options[PropertyNames.DeviceConfigurations].Value : null;

			// This product only carries the configured device configurations into the unit
			// parameter lookup in AddOutputsForProcessController.
			var product = new ProductDefinition();
			product.Products.Add( new ProductContainer() );

			product.Current.ChannelsSetting.DeviceConfigurations = deviceConfigurations;

			if( pc != null )
			{
				// The calculation adopts the controller's name, and every output added below is
				// tagged with it.
				Name = pc.Name;
				AddOutputsForProcessController( pc, product );
			}
			else if ( ((string)pcName ) != "EMPTY")
			{
				Logger.Warning( $"ProcessControllerResultsCalculation.OnRefresh process controller '{pcName}' not found" );
			}

			return numericErrors.ToArray();
		}

		private void AddOutputsForProcessController( IProcessController processController,
																	IProductDefinition product )
		{
			if (processController == null)
			{
				return;
			}

			// A controller that is not yet initialized only gets a warning, and no outputs are
			// added.
			if (!processController.IsInitialized)
			{
				Logger.Warning( $"ProcessControllerResultsCalculation.OnRefresh process controller '{processController.Name}' not initialized" );
			   
				return;
			}

			// The concrete base class is needed for GetEquipmentParameters and
			// BuildOutputResultDefinitions, so any other IProcessController implementation fails
			// with an InvalidCastException here.
			var pcImpl = (ProcessControllerBase)processController;

         IList<UnitParameter> unitParameters = product.GetUnitParametersForActiveProfiles( pcImpl.GetEquipmentParameters() );
			// Only the returned definitions are used; all four out values are discarded.
			var results = pcImpl.BuildOutputResultDefinitions( unitParameters, 
																			out _,
																			out _,
																			out _,
																			out _ );

			Logger.Information( $"ProcessControllerResultsCalculation.OnRefresh process controller: '{processController.Name}', units: {unitParameters.Count}, results: {results.Count}", false );

			foreach( var r in results )
			{
				// Each definition is cloned, and its CalculationName is set to this calculation's
				// name so consumers attribute the output to it.
				var result = r.Clone();
				result.Output.CalculationName = Name;

				Outputs.Add( result );
			}
		}

		/// <summary>
		/// Always returns an empty collection, because this calculation only publishes output
		/// definitions.
		/// </summary>
		protected override ResultCollection OnCalculate( ResultCollection inputs, CancellationToken cancellationToken )
		{
			return new ResultCollection();
		}
	}
}
