/*
 * Numerical unit with digital outputs, an operation behavior and a distance compensation flag. It
 * also keeps the time of the last zero measurement and gives access to reference verification
 * settings.
 */
using System;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver
{
    public interface IResistanceMeasurementUnit : INumericalMeasurementUnit
    {
        IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        ResistanceOperationBehavior OperationBehavior { get; set; }

        bool IsDistanceCompensationEnabled { get; }

        DateTime LastZeroMeasurement { get; set; }

        IExternalReferenceVerificationSettings GetReferenceVerificationSettings();
    }
}
