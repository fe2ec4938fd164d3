/*
 * Holds one decoded reading: resistance, distance and whether distance compensation was on. All
 * three values are fixed at construction.
 */
namespace CalraLin.Driver.Profibus.FNL
{
    public class NagyReadResult
    {
        private double _resistance;
        private double _distance;
        /// <summary>
        /// This flag is copied from the controller's setting at read time, not decoded from the
        /// device's input bytes.
        /// </summary>
        private bool _distanceCompensationEnabled;

        public NagyReadResult(double resistance, double distance, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool dcEnabled)
        {
            _resistance = resistance;
            _distance = distance;
            _distanceCompensationEnabled = dcEnabled;
        }

        public virtual double Resistance
        {
            get
            {
                return _resistance;
            }
        }

        public virtual double Distance
        {
            get
            {
                return _distance;
            }
        }

        public virtual bool DistanceCompensationEnabled
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return _distanceCompensationEnabled;
            }
        }

        public override string ToString()
        {
            // The unit text is fixed, and the numbers are formatted with the current culture, so
            // the decimal separator can vary.
            return "Resistance " + _resistance + " mOhm/Ohm, Distance: " + _distance + " mm";
        }
    }
}
