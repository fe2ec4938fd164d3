/*
 * Writes queued spectral channel data to files on the queue's worker task. Writers are kept per
 * measurement unit and per source ID, created on the first data for that source and then reused.
 * Later items for the same source therefore go into the same file until CloseAfterSave or a
 * service stop disposes the writers. The full-queue handler is replaced with an empty one, so a
 * full queue drops new items without stopping the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using CALREFEN.Driver;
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
        /// Maps each unit to its open writers, keyed by spectrum source ID.
        /// </summary>
        private readonly Dictionary<ISpectralMeasurementUnit, Dictionary<Guid, ISpectralFilePersistence>> _writers = new Dictionary<ISpectralMeasurementUnit, Dictionary<Guid, ISpectralFilePersistence>>();

        public int ItemCount
        {
            get { return _itemCount; }
            set
            {
                if (value == _itemCount)
                    return;

                _itemCount = value;
                // PropertyChanged is raised only when the value actually changes.
                OnPropertyChanged(nameof(ItemCount));
            }
        }

        protected override void OnQueuesizeLimitReachedAsync()
        {
        }

        protected void CallActionInternal(SpectrumAutoSaveQueueObject o)
        {
            // Uses the serial aspect file format.
            CallActionInternal<SerialAspectFilePersistence>(o);
        }

        protected void CallActionInternal<T>(SpectrumAutoSaveQueueObject o) where T : ISpectralFilePersistence, new()
        {
            if (!o.SpectralChannelData.Any())
                return;

            string autoSaveDirectory = o.AutoSaveDirectory;
            if (o.Unit != null && o.CreateSubDirectory)
            {
                // The subdirectory is the unit name with invalid path characters replaced by "_".
                autoSaveDirectory = autoSaveDirectory + "/" + FileSystemUtility.RemoveInvalidFilePathCharacters(o.Unit.Name, "_");
            }

            Dictionary<Guid, ISpectralFilePersistence> dict;
            if (!this._writers.TryGetValue(o.Unit, out dict))
            {
                // The directory is only ensured when a unit gets its writer table, so it is
                // created once per unit until its writers are closed.
                if (!Directory.Exists(autoSaveDirectory))
                    Directory.CreateDirectory(autoSaveDirectory);
                dict = new Dictionary<Guid, ISpectralFilePersistence>();
                this._writers.Add(o.Unit, dict);
            }

            // File names use the first channel that isn't a test spectrum, falling back to the
            // first channel; every file created for this item shares that time.
            DateTime dateTime = (o.SpectralChannelData.FirstOrDefault(x => x.Data.ExtendedInfo.SourceType != SpectralMeasurementChannelType.TestSpectrum) ?? o.SpectralChannelData[0]).TimeStamp;

            foreach (SpectralChannelData channelData in o.SpectralChannelData)
            {
                Guid sourceId = channelData.SourceID;

                ISpectrumSource spectrumSource = o.Unit.SpectrumSources[sourceId];

                SpectrumResult spectrumResult = new SpectrumResult(channelData.Data);
                spectrumResult.SetTimeStamp(channelData.Data.TimeStamp);

                ISpectralFilePersistence persistence;
                if (!dict.TryGetValue(sourceId, out persistence))
                {
                    // Year, month, day, hour, minute, second and millisecond joined by
                    // underscores, then the unit name and, when the source is known, a comma and
                    // the source name.
                    string filename = $"{dateTime:yyyy'_'MM'_'dd'_'HH'_'mm'_'ss'_'fff} {o.Unit.Name}{(spectrumSource != null ? ", " + spectrumSource.Name : "")}";
                    persistence = new T();
                    // The extension comes from the writer's file type and is appended after
                    // invalid characters are replaced.
                    filename = filename.RemoveInvalidFilePathCharacters("_") + persistence.FileType.GetFileExtension();
                    persistence.Filename = Path.Combine(autoSaveDirectory, filename);
                    dict.Add(sourceId, persistence);
                }

                MetaDataSpectrum data = ResultWriter.PrepareMetaDataSpectrum(spectrumResult, ResultValidityPersistenceMode.SaveResultAsReceived);

                IAppendSupport appendSupport = persistence as IAppendSupport;
                // Writers that support appending add to their existing file; the others get a
                // plain Write.
                if (appendSupport != null)
                {
                    appendSupport.Append(data, true);
                }
                else
                {
                    persistence.Write(data);
                }
            }
        }

        protected override void ProcessQueueItem(QueueItem queueItem)
        {
            SpectrumAutoSaveQueueObject autoSaveItem = (SpectrumAutoSaveQueueObject)queueItem.QueueObject;
            if (autoSaveItem.SpectralChannelData != null)
                CallActionInternal(autoSaveItem);
            if (autoSaveItem.CloseAfterSave)
                CloseWriters(autoSaveItem.Unit);

            ItemCount = Items.Count - 1;
        }

        protected override void OnStopping(bool force)
        {
            // A timeout of -1 makes Task.Wait block until the worker ends, so queued items being
            // written are not cut off by a timeout.
            base.OnStopping(-1, force);
        }

        protected override void OnStopped()
        {
            // The first key is read anew on each pass because CloseWriters removes it, which
            // avoids changing the dictionary while enumerating it.
            while (_writers.Keys.Any())
            {
                CloseWriters(_writers.Keys.First());
            }
        }

        private void CloseWriters(ISpectralMeasurementUnit unit)
        {
            Dictionary<Guid, ISpectralFilePersistence> unitWriters;
            // Units without open writers are ignored.
            if (this._writers.TryGetValue(unit, out unitWriters))
            {
                foreach (var spectralFilePersistence in unitWriters.Values)
                {
                    spectralFilePersistence.Dispose();
                }
                this._writers.Remove(unit);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
