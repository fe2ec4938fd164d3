using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;
using System;

namespace CALREFEN.Driver.Actions
{
    /// <summary>
    /// An attribute that maps a composable class to a converter class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ComposableToSimulationConverterAttribute : Attribute
    {
        public ComposableKind Kind { get; }

        public string[] Names { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComposableToSimulationConverterAttribute"/> class.
        /// </summary>
        /// <param name="kind">The kind of composable to convert.</param>
        /// <param name="names">The composable type names handled by the converter.</param>
        public ComposableToSimulationConverterAttribute(ComposableKind kind, params string[] names)
        {
            Kind = kind;
            // With no names given, Names is an empty array, and the converter then applies to the
            // whole kind.
            Names = names;
        }
    }

    /// <summary>
    /// A default implementation of a composable to simulation converter that just converts its child components.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.ApplicationController)]
    [ComposableToSimulationConverter(ComposableKind.PositioningSystem)]
    [ComposableToSimulationConverter(ComposableKind.ProcessController)]
    [ComposableToSimulationConverter(ComposableKind.IOInterface)]
    public class ChildComposablesToSimulationConverter : IComposableToSimulationConverter
    {
        public virtual bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // A parent counts as simulated when its child components are, per the context.
            return context.AreSimulation(composable.GetChildComponents());
        }

        public virtual IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            context.EnsureSimulatedComposables(composable.GetChildComponents());
            // Children are converted first, then replaced in place, because the parent object is
            // kept.
            context.ReplaceChildren(composable, composable);

            return composable;
        }
    }

    [ComposableToSimulationConverter(ComposableKind.Device)]
    public class DeviceToSimulationConverter : ChildComposablesToSimulationConverter
    {
        public override IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            var result = base.ConvertToSimulation(composable, context);

            // Profile compatibility checks are switched off for simulated spectrometers.
            if (result is SpectrometerDeviceBase spectrometer && spectrometer.CheckProfileCompatibility)
            {
                spectrometer.CheckProfileCompatibility = false;
            }

            return result;
        }
    }

}
