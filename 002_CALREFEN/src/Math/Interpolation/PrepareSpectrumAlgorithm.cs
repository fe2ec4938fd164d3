/*
 * Resamples a single-row spectrum onto target wavelengths using linear, Akima or cubic
 * interpolation. The targets are either an equidistant grid built from start, end and step, or an
 * arbitrary SpectralArgument. The constructors store the settings and check that the input covers
 * the target range. Calculate then checks that the data row and wavelength row have equal length
 * and writes the interpolated values into OutputSpectrum.Data[0], on the grid held in
 * OutputWavelengthArray.
 */
using CALREFEN.Common.Data;
using CALREFEN.Math.Compensation;
using CALREFEN.Math.Calculation;


namespace CALREFEN.Math.Interpolation
{
    public class PrepareSpectrumAlgorithm : IExceptionControlledAlgorithm
    {
        /// <summary>
        /// Sets no input spectrum, so InputSpectrum must be assigned before Calculate, which throws
        /// otherwise.
        /// </summary>
        public PrepareSpectrumAlgorithm(double startLambda,double endLambda, double stepWidth, InterpolationType interpolationType)
        {
            InterpolationType = interpolationType;
            UpdateSettings(startLambda, endLambda, stepWidth);
        }
        public PrepareSpectrumAlgorithm(double[] yValues, double[] xValues, double startLambda, double endLamdba, double stepWidth, InterpolationType interpolationType)
            : this(new Spectrum(yValues, xValues), startLambda, endLamdba, stepWidth, interpolationType) { }
        public PrepareSpectrumAlgorithm(Spectrum inputSpectrum, double startLambda,double endLambda, double stepWidth, InterpolationType interpolationType)
        {
            // Only the first and last input wavelengths are compared, so ascending order is
            // assumed. For an input covering 380 to 780, a request of 400 to 700 passes while a
            // start of 350 throws.
            var specMinLamda = inputSpectrum.WavelengthArray[0];
            var specMaxLambda = inputSpectrum.WavelengthArray[inputSpectrum.WavelengthArray.GetLine(0).Length -1];
            if(specMinLamda > startLambda || specMaxLambda < endLambda)
                throw new CalculationException("Interpolation_RangeMismatchText", startLambda, endLambda, specMinLamda, specMaxLambda);
            
            InputSpectrum = inputSpectrum;
            InterpolationType = interpolationType;           
            UpdateSettings(startLambda, endLambda, stepWidth);
        }
        /// <summary>
        /// This apporach allows an arbitary array as target wavelength
        /// </summary>
        public PrepareSpectrumAlgorithm(Spectrum inputSpectrum, SpectralArgument interpolatedWavelength, InterpolationType interpolationType)
        {
            // On a null argument the constructor returns with nothing set, leaving OutputSpectrum
            // and OutputWavelengthArray null.
            if (inputSpectrum == null || inputSpectrum.WavelengthArray == null || interpolatedWavelength == null)
                return;
            if (inputSpectrum.WavelengthArray[0] > interpolatedWavelength[0] ||
                inputSpectrum.WavelengthArray[inputSpectrum.WavelengthArray.GetLine(0).Length - 1] <
                interpolatedWavelength[interpolatedWavelength.GetLine(0).Length - 1])
                throw new System.ArgumentOutOfRangeException("wavelength array does not match interpolation arguments");
            InputSpectrum = inputSpectrum;
            InterpolationType = interpolationType;
            OutputWavelengthArray = interpolatedWavelength;
            // The output row starts as zeros, with one slot per target wavelength.
            OutputSpectrum = new SpectralArgument(new double[OutputWavelengthArray.GetLine(0).Length]);
        }

        public InterpolationType InterpolationType { get; set; }
        public SpectralArgument OutputSpectrum { get; private set; }

        public double StartLambda { get; private set; }

        public double EndLambda { get; private set; }

        public double InterpolationStepWidth { get; private set; }

        public Spectrum InputSpectrum {get;set;}
        public SpectralArgument OutputWavelengthArray { get; private set; }

        /// <summary>
        /// Each call rebuilds the target grid and replaces OutputSpectrum with a fresh zero row,
        /// discarding earlier results.
        /// </summary>
        public void UpdateSettings(double minLambda, double maxLambda, double width)
        {
            StartLambda = minLambda;
            EndLambda = maxLambda;
            InterpolationStepWidth = width;

            OutputWavelengthArray = new SpectralArgument(WavelengthArrayCreator.CreateEquidistantWavelengthArray(StartLambda, EndLambda, InterpolationStepWidth));
            OutputSpectrum = new SpectralArgument(new double[OutputWavelengthArray.GetLine(0).Length]);
        }

        public void Calculate()
        {
            if(InputSpectrum == null)
                throw new System.ArgumentNullException("Set a valid spectrum before interpolation");
            
            // Arrays must have same length
            int inputSpectrumRows = InputSpectrum.GetLine(0).Length, inputWavelengthRows = InputSpectrum.WavelengthArray.GetLine(0).Length;
            if (inputSpectrumRows != inputWavelengthRows) throw new System.ArgumentException("Length of x array != length of y array");

            // Relies on SpectralArgument converting implicitly to double[] for the Akima call; the
            // linear and cubic paths receive the SpectralArgument itself.
            double[] waveLengthArr = OutputWavelengthArray;
            switch (InterpolationType)
            {
                case InterpolationType.Linear:
                    OutputSpectrum.Data[0] = AdaptSpectrumToTargetLambdas.CalculateLinear(InputSpectrum, InputSpectrum.WavelengthArray, OutputWavelengthArray);
                    break;
                case InterpolationType.Akima:
                    // The Spectrum returned by the Akima call is stored as the output row through
                    // its implicit conversion.
                    OutputSpectrum.Data[0] = AkimaInterpolation.Calculate(InputSpectrum, waveLengthArr);
                    break;
                case InterpolationType.Cubic:
                    OutputSpectrum.Data[0] = AdaptSpectrumToTargetLambdas.CalculateCubic(InputSpectrum, InputSpectrum.WavelengthArray, OutputWavelengthArray);
                    break;
                // Any other InterpolationType value throws.
                default: throw new System.NotSupportedException(string.Format("Interploation Method {0} not supported at the moment", InterpolationType.ToString()));
            }
        }

        public bool SuppressExceptions { get; set; }
    }
}
