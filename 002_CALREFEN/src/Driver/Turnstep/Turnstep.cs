using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Turnstep
{
	/// <summary>
	/// Turnstep driver class.
	/// </summary>
	public class Turnstep : ITurnstep
	{
		/// <summary>
		/// Turnstep type.
		/// </summary>
		private readonly TurnstepType _type;
		/// <summary>
		/// Digital input channel.
		/// </summary>
		private readonly IDigitalInputChannel _digitalInputChannel;
		/// <summary>
		/// Digital output channel
		/// </summary>
		private readonly IDigitalOutputChannel _digitalOutputChannel;

		/// <summary>
		/// Set by <see cref="IsMeasurementTriggered"/>
		/// </summary>
		private bool _isMeasurementTriggered;
		/// <summary>
		/// Set by <see cref="IsBlackReferenceMeasurementTriggered"/>
		/// </summary>
		private bool _isBlackReferenceMeasurementTriggered;
		/// <summary>
		/// Set by <see cref="IsWhiteReferenceMeasurementTriggered"/>
		/// </summary>
		private bool _isWhiteReferenceMeasurementTriggered;
		/// <summary>
		/// Set by <see cref="IsSpeedLevelReached"/>
		/// </summary>
		private bool _isSpeedLevelReached;

		/// <summary>
		/// Initializes a new instance of the <see cref="Turnstep"/> class.
		/// </summary>
		/// <param name="type">The turnstep type.</param>
		/// <param name="digitalInputChannel">The digital input channel used for receiving data from turnstep.</param>
		/// <param name="digitalOutputChannel">The digital ouput channel used for sending commands to turnstep.</param>
		public Turnstep(TurnstepType type, IDigitalInputChannel digitalInputChannel, IDigitalOutputChannel digitalOutputChannel)
		{
			// The type decides how input bit 3 is read in UpdateDigitalInputState.
			_type = type;
			_digitalInputChannel = digitalInputChannel ?? throw new ArgumentNullException(nameof(digitalInputChannel));
			_digitalOutputChannel = digitalOutputChannel ?? throw new ArgumentNullException(nameof(digitalOutputChannel));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Turnstep"/> class.
		/// </summary>
		/// <param name="digitalInputChannel">The digital input channel used for receiving data from turnstep.</param>
		public Turnstep(IDigitalInputChannel digitalInputChannel)
		{
			// This instance can only read; SetSpeed dereferences the output channel and throws
			// when built this way. The type keeps its default value.
			_digitalInputChannel = digitalInputChannel ?? throw new ArgumentNullException(nameof(digitalInputChannel));
			_digitalOutputChannel = null;
		}

		/// <summary>
		/// Sets the speed.
		/// </summary>
		/// <param name="speedLevel">The turnstep speed level.</param>
		public void SetSpeed(TurnstepSpeedLevel speedLevel)
		{
			// All bits start false, so Off writes an all-false pattern and each other level sets
			// exactly one bit.
			var data = new DigitalArgument(_digitalOutputChannel.Length);

			switch (speedLevel)
			{
				case TurnstepSpeedLevel.Slow:
					// Bit 2 is slow, bit 1 medium, bit 0 fast; at most one bit is set at a time.
					data.Value[2] = true;
					break;
				case TurnstepSpeedLevel.Medium:
					data.Value[1] = true;
					break;
				case TurnstepSpeedLevel.Fast:
					data.Value[0] = true;
					break;
				case TurnstepSpeedLevel.Off:
					break;
			}

			// With inversion every bit is flipped, so Off becomes all true and Slow becomes only
			// bit 2 false.
			if (_digitalOutputChannel.InvertForSwivel)
			{
				for (var i = 0; i < data.Value.Length; i++)
				{
					data.Value[i] = !data.Value[i];
				}
			}

            _digitalOutputChannel.Write(data);
		}

		/// <summary>
		/// Updates the digital input state.
		/// </summary>
		private void UpdateDigitalInputState()
		{
			// The output channel needs at least three bits and the input channel at least four, or
			// the index accesses throw.
			var data = _digitalInputChannel.Read().Data;

			// Inversion happens before decoding, so the bit meanings below are always in
			// non-inverted form.
			if (_digitalInputChannel.InvertForSwivel)
			{
				for (var i = 0; i < data.Value.Length; i++)
				{
					data.Value[i] = !data.Value[i];
				}
			}

			_isMeasurementTriggered = data.Value[0];
			_isBlackReferenceMeasurementTriggered = data.Value[1];
			_isWhiteReferenceMeasurementTriggered = data.Value[2];
			// Bit 3 is active-high for the plain Turnstep type and active-low for every other type.
			_isSpeedLevelReached = _type == TurnstepType.Turnstep ? data.Value[3] : !data.Value[3];
		}

		/// <summary>
		/// Synchronizes the turnstep by reading its digital input and returns value indicating whether the measurement is triggered.
		/// </summary>
		/// <returns>True, if the measurement is triggered. Otherwise, false.</returns>
		public bool IsMeasurementTriggered()
		{
			// Each query performs a fresh hardware read; the cached fields are only valid until
			// the next read.
			UpdateDigitalInputState();
			return _isMeasurementTriggered;
		}

		/// <summary>
		/// Synchronizes the turnstep by reading its digital input and returns value indicating whether the black reference measurement is triggered.
		/// </summary>
		/// <returns>True, if the measurement is triggered. Otherwise, false.</returns>
		public bool IsBlackReferenceMeasurementTriggered()
		{
			UpdateDigitalInputState();
			return _isBlackReferenceMeasurementTriggered;
		}

		/// <summary>
		/// Synchronizes the turnstep by reading its digital input and returns value indicating whether the white reference measurement is triggered.
		/// </summary>
		/// <returns>True, if the measurement is triggered. Otherwise, false.</returns>
		public bool IsWhiteReferenceMeasurementTriggered()
		{
			UpdateDigitalInputState();
			return _isWhiteReferenceMeasurementTriggered;
		}

		/// <summary>
		/// Synchronizes the turnstep by reading its digital input and returns value indicating whether the speed level is reached.
		/// </summary>
		/// <returns>True, if the speed level is reached. Otherwise, false.</returns>
		public bool IsSpeedLevelReached()
		{
			UpdateDigitalInputState();
			return _isSpeedLevelReached;
		}
	}
}
