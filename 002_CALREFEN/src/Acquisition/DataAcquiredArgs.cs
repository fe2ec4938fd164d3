/*
 * Wraps the ChannelScan array from one acquisition for DataAcquired event handlers.
 */
using CALREFEN.Common.Data;
using System;

namespace CALREFEN.Acquisition
{
    public class DataAcquiredArgs : EventArgs
    {
        public ChannelScan[] Data { get; }
        public DataAcquiredArgs(ChannelScan[] data)
        {
            Data = data;
        }
    }
}
