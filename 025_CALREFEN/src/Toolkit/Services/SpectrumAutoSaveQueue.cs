/*
 * Saves spectra in the background. Each queued object carries a measurement unit, channel data and
 * a target directory, and the worker appends each channel's spectrum to a file kept open per unit
 * and source ID. Writers stay open across items until an item with CloseAfterSave arrives or the
 * service stops, and are then disposed. A full queue only drops items, because the
 * stop-on-overflow handler is overridden with an empty method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.IO.Aspect;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Services
{
    public class SpectrumAutoSaveQueueObject
    {
        public ISpectralMeasurementUnit Unit { get; set; }
        public SpectralChannelData[] SpectralChannelData { get; set; }
        public string AutoSaveDirectory { get; set; }
        public bool CloseAfterSave { get; set; }
        public bool CreateSubDirectory { get; set; }
    }

    public class SpectrumAutoSaveQueue : QueueServiceBase, INotifyPropertyChanged
    {
        private int _itemCount;

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public int ItemCount
        {
            get { return _itemCount; }
            set
            {
                if (value == _itemCount) return;
                _itemCount = value;
                OnPropertyChanged();
            }
        }

        protected override void OnQueuesizeLimitReachedAsync()
        {

        }

        protected void CallActionInternal(SpectrumAutoSaveQueueObject o)
        {
            var autoSaveDirectory = o.AutoSaveDirectory;

            // The unit name, with invalid path characters replaced by underscores, becomes a
            // subdirectory of the target directory.
            if (o.Unit != null && o.CreateSubDirectory)
            {
                autoSaveDirectory += "/" + FileSystemUtility.RemoveInvalidFilePathCharacters(o.Unit.Name, "_");
            }

            Dictionary<Guid, AspectFilePersistence> writers;
            // The directory is created only when the unit has no open writers, so later items for
            // the same unit keep writing where its first item chose.
            if (!_writers.TryGetValue(o.Unit, out writers))
            {
                if (!Directory.Exists(autoSaveDirectory))
                    Directory.CreateDirectory(autoSaveDirectory);
                writers = new Dictionary<Guid, AspectFilePersistence>();
                _writers.Add(o.Unit, writers);
            }
            foreach (var data in o.SpectralChannelData)
            {
                var sourceId = data.SourceID;
                var source = o.Unit.SpectrumSources[sourceId];
                var result = new SpectrumResult(data.Data);
                result.SetTimeStamp(data.Data.TimeStamp);

                AspectFilePersistence writer;
                // One file per source, named from the timestamp of its first spectrum, the unit
                // name and the source name if the source exists, in the form
                // "yyyy_MM_dd_HH_mm_ss_fff Unit, Source.dat"; later spectra are appended to it.
                if (!writers.TryGetValue(sourceId, out writer))
                {
                    var fileName = string.Format("{0:yyyy'_'MM'_'dd'_'HH'_'mm'_'ss'_'fff} {1}{2}.dat", result.TimeStamp, o.Unit.Name, source != null ? ", " + source.Name : null);
                    fileName = FileSystemUtility.RemoveInvalidFilePathCharacters(fileName, "_");

                    writer = new AspectFilePersistence
                    {
                        Filename = autoSaveDirectory + "/" + fileName
                    };
                    writers.Add(sourceId, writer);
                }
                writer.Write(ResultWriter.PrepareMetaDataSpectrum(result), false);
            }
        }

        protected override void ProcessQueueItem(QueueItem queueItem)
        {
            SpectrumAutoSaveQueueObject o = (SpectrumAutoSaveQueueObject) queueItem.QueueObject;

            // An object without channel data can be enqueued just to close the unit's files.
            if (o.SpectralChannelData != null)
            {
                CallActionInternal(o);
            }

            if (o.CloseAfterSave)
            {
                CloseWriters(o.Unit);
            }

            ItemCount = Items.Count - 1;
        }

        protected override void OnStopping(bool force)
        {
            // A timeout of -1 waits without limit, so the worker finishes the item in progress
            // before OnStopped disposes the writers.
            OnStopping(-1, force);


        }

        protected override void OnStopped()
        {
            // CloseWriters removes each unit it closes, so this loop ends once every unit's
            // writers are disposed.
            while (_writers.Keys.Any())
            {
                CloseWriters(_writers.Keys.First());
            }
        }

        private void CloseWriters(ISpectralMeasurementUnit unit)
        {
            Dictionary<Guid, AspectFilePersistence> writer;
            if (_writers.TryGetValue(unit, out writer))
            {
                foreach (var aspectFilePersistence in writer.Values)
                {
                    aspectFilePersistence.Dispose();
                }
                _writers.Remove(unit);
            }
        }

        /// <summary>
        /// Open file writers, keyed first by unit and then by source ID.
        /// </summary>
        private readonly Dictionary<ISpectralMeasurementUnit, Dictionary<Guid, AspectFilePersistence>> _writers = new Dictionary<ISpectralMeasurementUnit, Dictionary<Guid, AspectFilePersistence>>();

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
