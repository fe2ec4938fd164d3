/*
 * Binds a measurement channel for the UI: each read stores its result in LastData and increments
 * ReadCount, and each of these raises a change notification. The async variants run the same read
 * on the thread pool.
 */
using System;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Driver;

namespace CALREFEN.GalmeDor.Base
{
	public class ObservableMeasurementChannel : NotifyPropertyChangedImpl
	{
		private IChannelData _lastData;
		private int _readCount;

		public ObservableComposable Composable { get; private set; }
		public IMeasurementChannel MeasurementChannel => (IMeasurementChannel)Composable.Composable;

		public bool IsWritable => MeasurementChannel is IDuplexMeasurementChannel;

		public void ApplyParameters()
		{ }
		
		public IChannelData LastData
		{
			get { return _lastData; }
			protected set
			{
				if (value == _lastData)
					return;

				_lastData = value;
				NotifyPropertyChanged(nameof(LastData));
			}
		}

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

		/// <summary>
		/// Reads from the channel before touching any state, so if the channel read throws, neither
		/// LastData nor ReadCount changes.
		/// </summary>
		public IChannelData Read()
		{
			LastData = MeasurementChannel.Read();
			++ReadCount;
			return LastData;
		}
		public IAsyncResult ReadAsync()
		{
			// Returns the Task as IAsyncResult, and the change notifications are then raised on a
			// pool thread.
			return Task.Run(() => Read());
		}
		public IAsyncResult ApplyParametersAndReadAsync()
		{
			return Task.Run(() =>
			{
				ApplyParameters();
				Read();
			});
		}

		protected internal ObservableMeasurementChannel(ObservableComposable composable)
		{
			Composable = composable;
		}
	}
}
