/*
 * Converts spectrometer-related composables into their simulated forms, and each attribute ties a
 * converter to a composable kind and, optionally, to specific type names. Most converters work the
 * same way. IsSimulation checks whether the type string is already "Simulation".
 * ConvertToSimulation first hands the SpectralFrameBase found among the children to the context,
 * then swaps the composable's type through context.ChangeType and returns the replacement. The
 * continuous-lamp converter also copies the lamp type and slot index onto the replacement. The
 * power-supply lamp converter keeps the lamp itself and simulates only its interface child.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using static CALREFEN.Driver.Core.AutoWaveRangeDetection;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.TTiPowerSupply;
using System;
using System.Linq;

namespace CALREFEN.Driver.Actions
{
    /// <summary>
    /// Registered without type names, this converter is tied only to the continuous-lamp kind. The
    /// power-supply lamp converter below registers the same kind with a type name.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.SpectrometerContinuousLamp)]
    public class ContinuousLampToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // A composable counts as simulated only when its type string equals "Simulation"
            // exactly; any other value, including a different case, means it still needs
            // converting.
            return composable.ComposableType == "Simulation";
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            context.EnsureSimulatedComposable(composable.SearchChildren<SpectralFrameBase>());

            // Stays Unspecified when the source is not a SpectralContinuousLampBase, and that
            // value is then passed on to the simulated lamp.
            LampType startingLampType = LampType.Unspecified;

            if(composable is SpectralContinuousLampBase startingLamp)
            {
                //keep this lamp type so that the simulation has the correct lamptype as well in case of an automatic lamp detection
                startingLampType = startingLamp.LampType;
            }

            // ChangeType yields the replacement object, while the original composable is still
            // used below to read the slot index.
            var newComposable = context.ChangeType(composable, "Simulation");

            // If the replacement is not a SimSpectrometerContinuousLamp, it is returned without
            // the lamp type or slot index copied.
            if(newComposable is SimSpectrometerContinuousLamp simulatedLamp)
            {
                simulatedLamp.SetContinousLampType(startingLampType);

                //to get the right LEDs in simulation, we need to get their index and set it to the simulation's slot index
                if(composable is CenSpectrometerContinuousLampBase centaurusLamp)
                {
                    // Only CenSpectrometerContinuousLampBase sources supply an index; for other
                    // lamps SlotIndex keeps whatever the replacement was created with.
                    simulatedLamp.SlotIndex = centaurusLamp.Index;
                }
            }

            return newComposable;
        }
    }

    /// <summary>
    /// The type name in the attribute narrows this converter to one composable type within the
    /// kind; the output-channel converter below has the same shape.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.DigitalInputChannel,
        "Cen Digital In"
    )]
    public class CentaurusDigitalInputChannelToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable.ComposableType == "Simulation";
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            context.EnsureSimulatedComposable(composable.SearchChildren<SpectralFrameBase>());

            return context.ChangeType(composable, "Simulation");
        }
    }



    [ComposableToSimulationConverter(ComposableKind.DigitalOutputChannel,
        "Cen Digital Out"
    )]
    public class CentaurusDigitalOutputChannelToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable.ComposableType == "Simulation";
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            context.EnsureSimulatedComposable(composable.SearchChildren<SpectralFrameBase>());

            return context.ChangeType(composable, "Simulation");
        }
    }


    [ComposableToSimulationConverter(ComposableKind.SpectrometerContinuousLamp,
        "TTiPowerSupplyLamp"
    )]
    public class TTiToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            if(composable is TTiPowerSupplyContinuousLamp ttiLamp)
            {
                // Only the first interface is checked. No interfaces gives false, and a composable
                // of another class never counts as simulated here.
                return ttiLamp.Interfaces.FirstOrDefault()?.IsSimulated ?? false;           
            }

            return false;
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // Only the TTiPowerSupplyInterface child is simulated; no SpectralFrameBase search is
            // made here.
            context.EnsureSimulatedComposable(composable.SearchChildren<TTiPowerSupplyInterface>());

            // The same instance is returned because its type is not changed; the simulation lives
            // in the interface child.
            return composable;
        }
    }


    /// <summary>
    /// One converter serves two type names of the numerical output kind.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.NumericalOutputChannel,
        "CenLampIntensity",
        "Cen LED")]
    public class CentaurusNumericalOutputChannelToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable.ComposableType == "Simulation";
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            context.EnsureSimulatedComposable(composable.SearchChildren<SpectralFrameBase>());

            return context.ChangeType(composable, "Simulation");
        }
    }


    /// <summary>
    /// Eight temperature, current, voltage and power channel type names share this converter; a
    /// type name not listed here is not mapped to it by this attribute.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.NumericalInputChannel,
        "CenDigitalIoBoardTemperatureChannel",
        "CenSpectrometerInterfaceTemperatureChannel",
        "CenLampControllerTemperatureChannel",
        "CenLampControllerCurrentChannel",
        "CenLampControllerVoltageChannel",
        "CenLampControllerPowerChannel",
        "CenSystemPowerInputChannel",
        "CenSystemTemperatureInputChannel"
        )]
    public class CentaurusNumericalInputChannelToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable.ComposableType == "Simulation";
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            context.EnsureSimulatedComposable(composable.SearchChildren<SpectralFrameBase>());

            return context.ChangeType(composable, "Simulation");
        }
    }
}
