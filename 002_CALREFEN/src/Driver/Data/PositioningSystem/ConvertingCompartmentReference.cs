using System;
using System.Xml.Serialization;
using CALREFEN.Math;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    [Serializable]
    public class ConvertingCompartmentReference : QCompartmentReference
    {
        public bool VerticalDisplay { get; set; }

        public override bool Equals(CompartmentReference r)
        {
            ConvertingCompartmentReference other = r as ConvertingCompartmentReference;

            // Requires the other object to be this exact kind of reference or a subtype, then adds
            // VerticalDisplay to the base comparison.
            return other != null &&
                   base.Equals(r) &&
                   VerticalDisplay == other.VerticalDisplay;
        }
    }

    /// <summary>
    /// Definiert die Parameter, welche zusammen mit der Kamera-Kollisionskurve den Bahnverlauf in convertingMode bestimmt.
    /// </summary>
    [Serializable]
    public class ConvertingVPreset : Preset
    {
        /// <summary>
        /// Die Anzahl von Messpunkten, bis die Leerzeile zwischen Sheets so kurz wie möglich gemacht wird.
        /// </summary>
        public int NumberOfMeasurementPoints;

        /// <summary>
        /// Zu messende Folie spiegeln.
        /// </summary>
        public bool Flip { get; set; }

        /// <summary>
        /// Geschwindigkeit, mit der falls nötig beschleunigt oder abgebremst wird, bis die richtige Fahrt aufgebaut ist.
        /// </summary>
        public Velocity ConveyorSpeed { get; set; }

        /// <summary>
        /// Geschwindigkeit der Traversenbewegung.
        /// </summary>
        public Velocity TraverseSpeed { get; set; }

        /// <summary>
        /// Abstand zwischen Sensorachse und der Position der Traverse, bei der innerhalb der Sheets gemessen wird.
        /// </summary>
        /// <remarks>Die Vermessung bewegt sich von hier aus jeweils entlang der Mitellinien entlang der Messorte.</remarks>
        public Length MeasureAreaBottomMargin { get; set; }

        /// <summary>
        /// Abstand zwischen Sensorachse und der höchsten Position auf der Traverse bei Messungen.
        /// </summary>
        public Length MeasureAreaTopMargin { get; set; }

        /// <summary>
        /// Abstand zwischen Sensorachse und niedrigster Position mit der Folienkante als Bezugslinie,
        /// wird Kantenerkennung durchgeführt.
        /// Damit es nie zu einer Kollision kommt, werden Messungen des Sheets deaktiviert, sobald beim Anfahren des Ziels
        /// die Position der Folienkante überschritten wird.
        /// </summary>
        public Length MoveAreaBottomMargin { get; set; }

        /// <summary>
        /// Abstand zwischen Sensorachse und der am weitesten oben gelegenene Position der Traverse bei der Kantenerkennung.
        /// </summary>
        public Length MoveAreaTopMargin { get; set; }

        /// <summary>
        /// Geschwindigkeit mit der gefahren wird, insbesondere bei Kantenerkennung.
        /// </summary>
        public override Velocity GetConveyorSpeed()
        {
            return ConveyorSpeed;
        }

        /// <summary>
        /// Seite, von der die Messung der einzelnen Sheets des jeweiligen Loads startet.
        /// </summary>
        public override int GetStartSide()
        {
            // Flip selects side 1, and otherwise side -1.
            if (Flip)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
