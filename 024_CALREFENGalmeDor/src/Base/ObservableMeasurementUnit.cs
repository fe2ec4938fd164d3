/*
 * Binds a measurement unit for the UI. A scan arrives either from a single Read or from a stream
 * started with StartReadingStream, and both paths count it, store it in LastData and notify. While
 * streaming, the unit's data and error events are raised again with this wrapper as the sender.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.GalmeDor.Base
{
	public class ObservableMeasurementUnit : NotifyPropertyChangedImpl
	{
		public ObservableComposable Composable { get; private set; }

		public IMeasurementUnit MeasurementUnit => (IMeasurementUnit)Composable.Composable;

		/// <summary>
		/// ReadMode is set before ApplyParameter, so the unit applies the new mode.
		/// </summary>
		public void ApplyParameters(ReadMode readMode)
		{
			MeasurementUnit.ReadMode = readMode;
			MeasurementUnit.ApplyParameter();
		}

		private ChannelScan _lastData;
		public ChannelScan LastData
		{
			get { return _lastData; }
			protected set
			{
				if (value == _lastData)
					return;
				
				// Converts each spectral channel's values to percent type in place before storing,
				// so listeners see converted data. A null scan skips this step but still gets a
				// time stamp.
				if (value != null)
				{
					foreach (var c in value.GetSpectralChannelDataArray())
						c.Data.TryConvertValuesToPercentType();
				}

				_lastData = value;
				// The time stamp marks when the data arrived. The unit must implement
				// ITimeStampSynchronize or the cast throws.
				LastDataSetTime = (((ITimeStampSynchronize)MeasurementUnit).UseLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow);
				NotifyPropertyChanged(nameof(LastData));
			}
		}

		public DateTime LastDataSetTime { get; private set; }

		private int _readCount;
		public int ReadCount
		{
			get { return _readCount; }
			set
			{
				if (value == _readCount)
					return;

				_readCount = value;
				NotifyPropertyChanged(nameof(ReadCount));
			}
		}

		public ChannelScan Read()
		{
			var data = MeasurementUnit.Read();
			++ReadCount;
			LastData = data;
			return LastData;
		}
		public void StartReadingStream()
		{
			// The handlers are attached before the stream starts, so the first scans are not
			// missed. Each call attaches them again, so calling it twice delivers every scan
			// twice.
			MeasurementUnit.DataReadEvent += OnReadEvent;
			MeasurementUnit.ErrorEvent += OnErrorEvent;
			MeasurementUnit.StartReading(ReadMode.Stream);
		}
		public void StopReading()
		{
			// Stops the unit before detaching, so scans are still handled until reading has
			// stopped.
			MeasurementUnit.StopReading();
			MeasurementUnit.DataReadEvent -= OnReadEvent;
			MeasurementUnit.ErrorEvent -= OnErrorEvent;
		}
		
		public event ObservableMeasurementUnitDataReadEventArgs? DataReadEvent;
		public event ObservableMeasurementUnitErrorEventArgs? ErrorEvent;

		protected internal ObservableMeasurementUnit(ObservableComposable composable)
		{
			Composable = composable;
		}
		
		private void OnReadEvent(IComposable sender, ChannelScan data)
		{
			++ReadCount;
			LastData = data;
			DataReadEvent?.Invoke(this, data);
		}
		private void OnErrorEvent(IComposable sender, DataServiceException error)
		{
			ErrorEvent?.Invoke(this, error);
		}
	}
}
