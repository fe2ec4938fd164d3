/*
 * Maps the application-side reference, lamp and wavelength enums onto their CAN-side counterparts,
 * with one switch per mapping. A value outside the listed cases, such as an undefined integer cast
 * to the enum, falls through to a fixed default for that mapping instead of throwing.
 */
namespace RalsaRo.CAN.Messages.Constants
{
    internal static class DataConversionExtensions
    {
        public static referencestatus ToCanType(this ReferenceState referenceState)
        {
            switch (referenceState)
            {
                case ReferenceState.Valid: { return referencestatus.valid; }
                case ReferenceState.NotValid: { return referencestatus.notvalid; }
                case ReferenceState.Old: { return referencestatus.oldvalid; }
                case ReferenceState.Expired: { return referencestatus.expired; }
            }
            // An unlisted value falls back to valid, the same result as ReferenceState.Valid.
            return referencestatus.valid;
        }

        public static internalreferencemode ToCanType(this InternalReferenceMode referenceMode)
        {
            switch (referenceMode)
            {
                case InternalReferenceMode.Off: { return internalreferencemode.off; }
                case InternalReferenceMode.White: { return internalreferencemode.white; }
                case InternalReferenceMode.Black: { return internalreferencemode.black; }
                case InternalReferenceMode.Failure: { return internalreferencemode.failure; }
            }
            // An unlisted value falls back to off, the same result as InternalReferenceMode.Off.
            return internalreferencemode.off;
        }

        public static lightsourcestate ToCanType(this LampState lampState)
        {
            switch (lampState)
            {
                case LampState.On: { return lightsourcestate.on; }
                case LampState.Off: { return lightsourcestate.off; }
                case LampState.OpenCircuit: { return lightsourcestate.opencircuit; }
                case LampState.ShortCircuit: { return lightsourcestate.shortcircuit; }
            }
            // An unlisted value falls back to on, the same result as LampState.On.
            return lightsourcestate.on;
        }

        /// <summary>
        /// Collapses the four lamp states to two results: On gives OK, while Off, OpenCircuit and
        /// ShortCircuit give defect; Default is returned only for values outside these four cases.
        /// </summary>
        public static bulbstatus ToCanType2(this LampState lampState)
        {
            switch (lampState)
            {
                case LampState.On: { return bulbstatus.OK; }
                case LampState.Off:
                case LampState.OpenCircuit:
                case LampState.ShortCircuit: { return bulbstatus.defect; }
            }
            return bulbstatus.Default;
        }

        public static WavelengthAccuracyStatusCan ToCanType(this WavelengthAccuracyStatus status)
        {
            switch (status)
            {
                case WavelengthAccuracyStatus.Default: { return WavelengthAccuracyStatusCan.Default; }
                case WavelengthAccuracyStatus.Valid: { return WavelengthAccuracyStatusCan.Valid; }
                case WavelengthAccuracyStatus.Warning: { return WavelengthAccuracyStatusCan.Warning; }
                case WavelengthAccuracyStatus.Error: { return WavelengthAccuracyStatusCan.Error; }
            }
            // Default is both the mapping for WavelengthAccuracyStatus.Default and the fallback
            // for unlisted values.
            return WavelengthAccuracyStatusCan.Default;
        }
    }
}
