/*
 * State of a digital output channel given as values, a mask and an invert flag; the input variant
 * adds a TriggerEdge.
 */
using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    [Serializable]
	public class DigitalOutputChannelState
	{
		public DigitalChannelReference Channel { get; set; }
		public WordBitMask Values { get; set; }
		public WordBitMask Mask { get; set; }
		public bool Invert { get; set; }
	}

	[Serializable]
	public class DigitalInputChannelState : DigitalOutputChannelState
	{
		public TriggerEdge Edge { get; set; }
	}
}
