/*
 * Builds display names for resistance components from their parent in the component tree. Each
 * helper returns null when the parent does not fit its expected shape, and callers fall back to
 * default naming.
 */
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Nagy
{
    public static class ResistenceExtensions
    {
        public static string GenerateResistenceHardwareInterfaceName(this IComposable parent)
        {
            // The parent must be a resistance input channel with at least one parent component.
            // The first of those must be a measurement unit, or null is returned.
            if (parent is IResistanceInputChannel && (parent?.ParentComponents.Count ?? 0) > 0)
            {
                var spectrometer = parent.ParentComponents.First().Value as IMeasurementUnit;
                if (spectrometer != null)
                {
                    return $"{spectrometer.Name} Hardware Interface";
                }
            }
            return null;
        }

        public static string GenerateResistenceChannelName(this IComposable parent, int sortNumber)
        {
            if (parent is IMeasurementUnit)
            {
                var result = $"{parent.Name} Input Channel";
                // A sortNumber of 1 or less gives just "Unit Input Channel". For example, 2 gives
                // "Unit Input Channel 2".
                if (sortNumber > 1)
                {
                    result += $" {sortNumber}";
                }

                return result;
            }
            return null;
        }
    }
}
