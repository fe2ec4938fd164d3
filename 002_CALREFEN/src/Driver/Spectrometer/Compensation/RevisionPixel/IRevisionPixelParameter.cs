namespace CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel
{
    /// <summary>
    /// The pixels are uint, so negative pixel positions cannot be expressed.
    /// </summary>
    public interface IRevisionPixelParameter
    {
        /// <summary>
        /// Returns the revision pixels.
        /// </summary>
        uint[] Pixels
        {
            get;
        }
    }
}
