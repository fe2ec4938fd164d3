using System;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Properties;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// One filter of a module's diffuse straylight settings: the signal between the two edges lies
    /// behind the filter, so it is straylight only; WaveFilter is the wavelength that level belongs to.
    /// </summary>
    public class StraylightFilter
    {
        public StraylightFilter(double waveFilter, double waveEdgeFrom, double waveEdgeTo)
        {
            WaveFilter = waveFilter;
            WaveEdgeFrom = waveEdgeFrom;
            WaveEdgeTo = waveEdgeTo;
        }

        public double WaveFilter { get; }
        public double WaveEdgeFrom { get; }
        public double WaveEdgeTo { get; }

        public override string ToString()
        {
            return string.Format(SpectralResources.StraylightFilter_ToString_Wave_Filter___0__Wave_Edge_From___1__Wave_Edge_To___2_, WaveFilter, WaveEdgeFrom, WaveEdgeTo);
        }
    }

    /// <summary>
    /// Diffuse straylight suppression: the straylight level of each filter is the mean signal between
    /// its edges times the weight factor; the level at every pixel is interpolated linearly between the
    /// filter wavelengths (held constant outside them) and subtracted.
    /// </summary>
    public class StraylightDiffuse
    {
        private readonly StraylightFilter[] _filters;
        private readonly double[] _wavelengths;
        private readonly double _weightFactor;

        public StraylightDiffuse(StraylightFilter[] filters, double[] origWavelengths, double weightFactor)
        {
            _filters = filters.OrderBy(f => f.WaveFilter).ToArray();
            _wavelengths = origWavelengths;
            _weightFactor = weightFactor;
        }

        public StraylightFilter[] Filters => _filters;
        public double WeightFactor => _weightFactor;

        public SpectralArgument Calculate(SpectralArgument source, bool overWrite)
        {
            var result = overWrite ? source : source.Clone();
            foreach (var row in result.Data)
            {
                var levels = _filters.Select(f => Level(row, f)).ToArray();
                for (int p = 0; p < row.Length && p < _wavelengths.Length; p++)
                {
                    row[p] -= Interpolate(_wavelengths[p], levels);
                }
            }
            return result;
        }

        private double Level(double[] row, StraylightFilter filter)
        {
            double from = System.Math.Min(filter.WaveEdgeFrom, filter.WaveEdgeTo);
            double to = System.Math.Max(filter.WaveEdgeFrom, filter.WaveEdgeTo);
            double sum = 0;
            int count = 0;
            for (int p = 0; p < row.Length && p < _wavelengths.Length; p++)
            {
                if (_wavelengths[p] >= from && _wavelengths[p] <= to)
                {
                    sum += row[p];
                    count++;
                }
            }
            return count == 0 ? 0.0 : _weightFactor * sum / count;
        }

        private double Interpolate(double wavelength, double[] levels)
        {
            if (wavelength <= _filters[0].WaveFilter)
                return levels[0];
            for (int i = 1; i < _filters.Length; i++)
            {
                if (wavelength <= _filters[i].WaveFilter)
                {
                    double span = _filters[i].WaveFilter - _filters[i - 1].WaveFilter;
                    double t = span == 0 ? 1.0 : (wavelength - _filters[i - 1].WaveFilter) / span;
                    return levels[i - 1] + t * (levels[i] - levels[i - 1]);
                }
            }
            return levels[levels.Length - 1];
        }
    }
}
