/*
 * Converters here decide, for one kind of composable and optionally for specific type names,
 * whether a composable already counts as simulated and produce its simulated counterpart. Each one
 * either changes the object in place and returns it, or builds a new object. Some converters call
 * back into the shared ConvertToSimulationContext so that children are converted first. Equipment
 * does this for all its devices and channels, a frame for its interface, and a flash lamp for its
 * frame. The context records each replacement, so later steps that copy configuration or swap
 * children can use it.
 */
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Actions
{
    /// <summary>
    /// This one reports every composable as already simulated and returns it unchanged. It is
    /// registered only for the "Manual" continuous lamp type, but the context also creates it
    /// directly whenever no registered converter matches a composable's kind.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.SpectrometerContinuousLamp, "Manual")]
    public class DefaultComposableToSimulationConverter : IComposableToSimulationConverter
    {
        public virtual bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return true;
        }

        public virtual IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable;
        }
    }

    [ComposableToSimulationConverter(ComposableKind.Equipment)]
    public class EquipmentToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            var equipment = (IEquipment)composable;
            // Equipment counts as simulated only if every element of all six collections does; an
            // empty collection adds no condition.
            return context.AreSimulation(equipment.Devices, equipment.MeasurementUnits, equipment.DigitalInputChannels, equipment.DigitalOutputChannels, equipment.NumericalInputChannels, equipment.NumericalOutputChannels);
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            var equipment = (IEquipment)composable;
            // The children are converted first so their replacements are in the context's map;
            // ReplaceChildren then swaps them inside this same equipment object, which is returned
            // rather than a new one.
            context.EnsureSimulatedComposables(equipment.Devices, equipment.MeasurementUnits, equipment.DigitalInputChannels, equipment.DigitalOutputChannels, equipment.NumericalInputChannels, equipment.NumericalOutputChannels);
            context.ReplaceChildren(equipment, equipment);
            return composable;
        }
    }

    [ComposableToSimulationConverter(ComposableKind.MeasurementUnit)]
    public class MeasurementUnitToSimulationConverter : ChildComposablesToSimulationConverter
    {
        public override IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // Only spectral measurement units have their swiveling white and black references
            // turned off; every measurement unit then goes to the base converter.
            if (composable is Driver.Spectrometer.SpectralMeasurementUnitBase measurementUnit)
            {
                measurementUnit.HasSwivelingWhiteReference = false;
                measurementUnit.HasSwivelingBlackReference = false;
            }

            return base.ConvertToSimulation(composable, context);
        }
    }

    [ComposableToSimulationConverter(ComposableKind.HardwareInterface)]
    public class SpectralInterfaceToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // `&&` binds tighter than `||`, so this is true either for a simulated spectrometer
            // interface or for a TTi power supply interface that is already flagged as simulated.
            return composable is Spectrometer.Simulation.SimSpectrometerInterface ||
                   composable is TTiPowerSupply.TTiPowerSupplyInterface x &&
                   x.IsSimulated;
        }
        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // A spectral interface is replaced by a new simulated interface that keeps only its
            // name, while a TTi power supply is flagged in place and returned as is.
            if (composable is SpectralInterfaceBase spectralInterface)
            {
                return new Spectrometer.Simulation.SimSpectrometerInterface { Name = spectralInterface.Name };
            }
            if (composable is TTiPowerSupply.TTiPowerSupplyInterface ttiPowerSupply)
            {
                ttiPowerSupply.IsSimulated = true;
            }
            return composable;
        }
    }

    [ComposableToSimulationConverter(ComposableKind.SpectrometerFrame)]
    public class SpectralFrameToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable is Driver.Spectrometer.Simulation.SimSpectrometerFrame;
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            var spectralFrame = (SpectralFrameBase)composable;
            var simulatedFrame = new Driver.Spectrometer.Simulation.SimSpectrometerFrame { Name = spectralFrame.Name };

            // Only the first spectral interface child is used. With none, a fresh one is made; for
            // a frame named "F1" it is named "SI F1". Otherwise the interface goes through the
            // context, so anything else referring to it gets the same converted instance.
            var spi = spectralFrame.GetChildComponents().OfType<SpectralInterfaceBase>().FirstOrDefault();

            IComposable simSpi = spi == null ? new Driver.Spectrometer.Simulation.SimSpectrometerInterface() { Name = "SI " + spectralFrame.Name } : context.GetOrCreateSimulatedComposable(spi);

            simulatedFrame.AddLink(simSpi);

            return simulatedFrame;
        }
    }

    [ComposableToSimulationConverter(ComposableKind.SpectrometerFlashLamp)]
    public class FlashLampToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable.ComposableType == "Simulation";
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // The frame found among the lamp's children is converted before ChangeType, so its
            // replacement is already in the context's map when the configuration is copied. A null
            // result from the search is skipped.
            context.EnsureSimulatedComposable(composable.SearchChildren<Driver.Core.SpectralFrameBase>());
            return context.ChangeType(composable, "Simulation");
        }
    }

    /// <summary>
    /// This converter is specialized for two type names of numerical input channel, so for those
    /// types the context picks it over any generic converter of the same kind.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.NumericalInputChannel, "NAGY SRM-50 Serial/Ethernet", "NAGY SRM-50 PB")]
    public class NagySerialChannelToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable.ComposableType == "NAGY SRM-50 Simulation";
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return context.ChangeType(composable, "NAGY SRM-50 Simulation");
        }
    }
}
