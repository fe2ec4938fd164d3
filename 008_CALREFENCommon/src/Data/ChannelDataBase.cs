using System;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Base of the typed channel data: one value read from a source at a time.
    /// </summary>
    /// <typeparam name="TType">Type of the channel data.</typeparam>
    public abstract class ChannelDataBase<TType> : IChannelData<TType>
    {
        protected ChannelDataBase(Guid sourceId, string sourceName, DateTime timeStamp, TType data)
        {
            UniqueID = Guid.NewGuid();
            SourceID = sourceId;
            SourceName = sourceName;
            TimeStamp = timeStamp;
            Data = data;
        }

        public Guid UniqueID { get; }

        public Guid SourceID { get; protected set; }

        public string SourceName { get; protected set; }

        public DateTime TimeStamp { get; protected set; }

        public TType Data { get; protected set; }
    }
}
