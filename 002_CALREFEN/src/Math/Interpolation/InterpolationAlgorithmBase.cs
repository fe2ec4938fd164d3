/*
 * Base class for interpolation algorithms. It keeps the input spectrum, the target wavelengths as
 * rows of a jagged array, and a result array of matching shape. Callers supply input through a
 * SetInputData overload, which sizes the result rows to match the target rows. The subclass's
 * Calculate then reads InputSpectrum and InputWavelengths and writes ResultSpectrum and
 * ResultValues, which GetResult returns.
 */
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Interpolation
{
    public abstract class InterpolationAlgorithmBase : IInterpolationAlgorithm
    {
        /// <summary>
        /// Starts with a 1x1 target and result so that a single-wavelength run can reuse them.
        /// </summary>
        public InterpolationAlgorithmBase()
        {
            _inputWavelengths = new double[1][];
            _inputWavelengths[0] = new double[1];
            _resultValues = new double[1][];
            _resultValues[0] = new double[1];
        }

        /// <summary>
        /// This constructor does not allocate _resultValues; it stays null until a SetInputData
        /// overload sizes it.
        /// </summary>
        public InterpolationAlgorithmBase(Spectrum inputSpectrum, double[][] inputWavelengths)
        {
           _inputSpectrum = inputSpectrum; 
           _inputWavelengths = inputWavelengths;
        }
        /// <summary>
        /// This constructor also leaves _resultValues null until a SetInputData overload sizes it.
        /// </summary>
        public InterpolationAlgorithmBase(Spectrum inputSpectrum, double[] inputWavelengths)
        {
            _inputSpectrum = inputSpectrum;
            _inputWavelengths = new double[1][];
            _inputWavelengths[0] = inputWavelengths;
        }

        private Spectrum _inputSpectrum;
        private double[][] _inputWavelengths;
        private Spectrum _resultSpectrum;
        private double[][] _resultValues;

        protected internal Spectrum InputSpectrum
        {
            get { return _inputSpectrum; }
            set { _inputSpectrum = value; }
        }

        protected internal double[][] InputWavelengths
        {
            get { return _inputWavelengths; }
            set { _inputWavelengths = value; }
        }

        protected internal Spectrum ResultSpectrum
        {
            get { return _resultSpectrum; }
            set { _resultSpectrum = value; }
        }

        protected internal double[][] ResultValues
        {
            get { return _resultValues; }
            set { _resultValues = value; }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy. A later single-wavelength run that reuses
        /// the arrays writes into this same instance.
        /// </summary>
        public double[][] GetResult()
        {
            return _resultValues;
        }

        public void SetInputData(Spectrum inputSpectrum, double waveLength)
        {
            _inputSpectrum = inputSpectrum;
            SetSingle(waveLength);
        }

        public void SetInputData(Spectrum inputSpectrum, double[] waveLengths)
        {
            _inputSpectrum = inputSpectrum;
            Set1D(waveLengths);
        }

        public void SetInputData(Spectrum inputSpectrum, double[][] waveLengths)
        {
            _inputSpectrum = inputSpectrum; 
            Set2D(waveLengths);
        }

        public abstract void Calculate();

        private void SetSingle(double value)
        {
            // Reuses the existing 1x1 arrays when the current shape is already one target with
            // results allocated. Otherwise both arrays are rebuilt at that shape.
            if (_inputWavelengths != null && (_inputWavelengths.Length == 1 && _inputWavelengths[0].Length == 1) && _resultValues != null)
            {
                _inputWavelengths[0][0] = value;
            }
            else
            {
                _inputWavelengths = new double[1][];
                _inputWavelengths[0] = new []{value};

                _resultValues = new double[1][];
                _resultValues[0] = new double[1];
            }
        }

        /// <summary>
        /// Stores the given row as the only target row without copying it and gives the result row
        /// the same length.
        /// </summary>
        private void Set1D(double[] value)
        {
            _inputWavelengths = new double[1][];
            _inputWavelengths[0] = value;
            _resultValues = new double[1][];
            _resultValues[0] = new double[value.Length];
        }
        
        /// <summary>
        /// Creates one result row per target row, each as long as its target row.
        /// </summary>
        private void Set2D(double[][] value)
        {
            _inputWavelengths = value;
            _resultValues = new double[value.Length][];
            for (var i = 0; i < value.Length; i++)
                _resultValues[i] = new double[value[i].Length];
        }

    }
}
