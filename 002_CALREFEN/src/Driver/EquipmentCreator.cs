using System;
using System.Globalization;
using System.IO; 
using System.Linq; 
using CALREFEN.Composables;
using CALREFEN.Composables.Data; 
using CALREFEN.Common.IO; 
using CALREFEN.Properties;

namespace CALREFEN.Driver
{
	/// <summary>
	/// Factory that creates a new instance of the equipment located in a specified file.
	/// </summary>
	public abstract class EquipmentCreator
	{
		/// <summary>
		/// Creates a new equipment control for the specified equipment configuration file.
		/// </summary>
		/// <param name="pathToOscxFile">Path to an CALREFEN equipment configuration file (*.oscx).</param>
		/// <returns>A new instance of the equipment located in the specified file.</returns>
		/// <exception cref="ComposableBuilderException">The equipment configuration file is invalid or is missing an equipment.</exception>
		/// <exception cref="FileNotFoundException">The equipment configuration file could not be found.</exception>
		public static IEquipmentControl CreateEquipmentControl(string pathToOscxFile)
		{
			// Resources are forced to the invariant culture before anything is loaded, so messages
			// and parsing do not depend on the machine's culture.
			CommonResources.Culture = DataResources.Culture = SpectralResources.Culture = CultureInfo.InvariantCulture;

			// The framework is initialized before the file is checked, so this call runs even when
			// the path turns out to be invalid.
			Framework.Initialize();

			// Whitespace-only paths are rejected with the same exception as null.
			if (string.IsNullOrWhiteSpace(pathToOscxFile))
			{
				throw new ArgumentNullException(nameof(pathToOscxFile));
			}

			if (!CalrefenFile.Exists(pathToOscxFile))
			{
				throw new FileNotFoundException($"OSCX file '{pathToOscxFile}' not found.", pathToOscxFile);
			}

			var store = ComposableConfigurationStoreExtensions.Load(pathToOscxFile);
			var builder = new ComposableBuilder(store, false);
			// Only the first equipment configuration in the file is used.
			var configuration = store.GetConfigurations(ComposableKind.Equipment).FirstOrDefault();
			if (configuration == null)
			{
				throw new ComposableBuilderException("Wrong configuration. No equipment found. Please add an equipment to your configuration.");
			}

			// If the built composable is not an IEquipment, the cast passes null into
			// EquipmentControl rather than throwing here.
			return new EquipmentControl(builder.Build(configuration.UniqueID) as IEquipment);
		}
	}
}
