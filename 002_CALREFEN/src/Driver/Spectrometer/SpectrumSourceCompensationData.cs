using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Datenstruktur, um vom Plugin Aufnahmen im Compensations-Dialog zurück zum Mausaufnahme-Dialog zu übertragen.
    /// Tiefe Kopien sind unbedingt erforderlich, weil ansonsten bei Änderungen des Compensation-Plugins ggf.
    /// bereits vorhandene Spektren in der Datenkette ebenfalls geändert würden.
    /// </summary>
    [CollectionDataContract]
    [ReflectionKnownType]
    [Serializable]
    public class SpectrumSourceCompensationData : List<Spectrum>, ICloneable
    {
        [DataMember]
        public string ModuleSerial { get; private set; }

        public static int CompensationDataLength => 6;

        /// <summary>
        /// Creates one null slot per compensation index, so the list always holds exactly
        /// CompensationDataLength entries (6) and callers can index it before any spectrum is
        /// recorded.
        /// </summary>
        public static SpectrumSourceCompensationData CreateEmpty(string moduleSerial)
        {
            SpectrumSourceCompensationData data = new SpectrumSourceCompensationData(moduleSerial,
                new List<Spectrum>());
            for (var iComp = 0; iComp < CompensationDataLength; iComp++)
            {
                data.Add(null);
            }

            return data;
        }

        /// <summary>
        /// Parameterless constructor used by serialization; the serial starts as an empty string,
        /// never null.
        /// </summary>
        public SpectrumSourceCompensationData() : base()
        {
            ModuleSerial = String.Empty;
        }

        public SpectrumSourceCompensationData(string moduleSerial, IEnumerable<Spectrum> data)
            : base(data)
        {
            ModuleSerial = moduleSerial;
        }

        public object Clone()
        {
            // Each spectrum is cloned individually so edits in the compensation dialog never reach
            // spectra already in the data chain; null slots stay null.
            return new SpectrumSourceCompensationData(ModuleSerial, this.ToList().Select(spc => spc?.Clone()).ToList());
        }
    }
}
