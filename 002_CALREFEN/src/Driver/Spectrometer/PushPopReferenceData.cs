/*
 * Saves and restores a spectral measurement unit's references together with each spectrum source's
 * reference and sample averaging counts and integration times. Push captures the references and
 * one snapshot per source, in source order. Pop loads those references back and writes the
 * snapshots onto the sources by index. Pop does nothing until a Push has succeeded, and it keeps
 * the snapshot, so the same state can be restored more than once.
 */
using CALREFEN.Composables;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer
{
    public class PushPopReferenceData
    {
        private SpectralMeasurementUnitBase _smub;

        private IList<ReferenceDataItem> _listSsRefPara;

        private IEnumerable<SpectrumSourceCompensationData> _listCompData;

        public PushPopReferenceData(ISpectralMeasurementUnit smu)
        {
            // If the unit is not a SpectralMeasurementUnitBase, this stays null and both Push and
            // Pop return false.
            _smub = smu as SpectralMeasurementUnitBase;
        }

        /// <summary>
        /// An immutable per-source snapshot whose nullable values let an unset setting be restored
        /// as unset.
        /// </summary>
        private class ReferenceDataItem : System.ICloneable
        {
            public ReferenceDataItem(
                uint? averageRef,
                uint? averageSample,
                double? integRef,
                double? integSample)
            {
                AverageRef = averageRef;
                AverageSample = averageSample;
                IntegRef = integRef;
                IntegSample = integSample;
            }

            public uint? AverageRef { get; }
            public uint? AverageSample { get; }
            public double? IntegRef { get; }
            public double? IntegSample { get; }

            object System.ICloneable.Clone()
            {
                return new ReferenceDataItem(AverageRef, AverageSample,
                    IntegRef, IntegSample);
            }
        }
        public bool Push()
        {
            // Clearing first means a failed Push leaves nothing for Pop to restore.
            _listSsRefPara = null;
            if (_smub == null)
            {
                return false;
            }

            _listCompData = _smub.GetReferences();
            // An empty reference set counts as failure, and it is dropped so Pop refuses.
            if (_listCompData == null || _listCompData.Count() == 0)
            {
                _listCompData = null;
                return false;
            }

            _listSsRefPara = new List<ReferenceDataItem>();

            foreach (ISpectrumSource ss in _smub.SpectrumSources)
            {
                ReferenceDataItem rdit = new ReferenceDataItem(
                    ss.ReferenceMeasurementAverage, ss.SampleMeasurementAverage,
                    ss.ReferenceMeasurementModuleIntegrationTimeMs,
                    ss.SampleMeasurementModuleIntegrationTimeMs);
                _listSsRefPara.Add(rdit);
            }

            return true;
        }

        public bool Pop()
        {
            if (_smub == null || _listSsRefPara == null ||
                _listCompData == null)
            {
                return false;
            }

            _smub.LoadReferences(_listCompData);

            IComposableCollection<ISpectrumSource> ssc = _smub.SpectrumSources;

            for (int i = 0; i < ssc.Count; ++i)
            {
                ISpectrumSource ss = ssc[i];
                // Snapshots are matched to sources by position, so the sources need the same count
                // and order they had at Push.
                ReferenceDataItem         rdit   = _listSsRefPara[i];

                ss.ReferenceMeasurementAverage = rdit.AverageRef;
                ss.SampleMeasurementAverage = rdit.AverageSample;

                ss.ReferenceMeasurementModuleIntegrationTimeMs = rdit.IntegRef;
                ss.SampleMeasurementModuleIntegrationTimeMs = rdit.IntegSample;
            }

            return true;
        }
    }
}
