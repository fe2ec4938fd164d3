using System;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Persisted form of a measurement unit's sample measurement history
    /// (<see cref="SpectralMeasurementUnitBase.SampleMeasurementHistory"/>): the oldest measurement first.
    /// </summary>
    [Serializable]
    [ReflectionKnownType(ReflectionScope.Global)]
    public class SampleMeasurementHistoryData
    {
        public SampleMeasurementHistoryMeasurementData[] Measurements { get; set; }
    }

    /// <summary>
    /// One sample measurement of the history: the spectra of its channels.
    /// </summary>
    [Serializable]
    public class SampleMeasurementHistoryMeasurementData
    {
        public SampleMeasurementHistorySpectralChannelData[] ChannelData { get; set; }
    }

    /// <summary>
    /// The spectrum of one spectrum source, as XML of its spectrum data model.
    /// </summary>
    [Serializable]
    public class SampleMeasurementHistorySpectralChannelData
    {
        public Guid SourceID { get; set; }

        public string SourceName { get; set; }

        public string Spectrum { get; set; }
    }
}
