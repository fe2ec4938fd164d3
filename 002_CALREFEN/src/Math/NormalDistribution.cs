namespace CALREFEN.Math
{
    /// <summary>
    /// The normal distribution of a mean and a variance.
    /// </summary>
    public class NormalDistribution
    {
        private readonly MathNet.Numerics.Distributions.Normal _normal;

        public NormalDistribution(double mean, double variance)
        {
            _normal = new MathNet.Numerics.Distributions.Normal(mean, System.Math.Sqrt(variance));
        }

        /// <summary>
        /// The probability density at x.
        /// </summary>
        public double Pdf(double x)
        {
            return _normal.Density(x);
        }
    }
}
