/*
 * Base classes for measurement channels. Read and Write throw NotInitializedException before
 * initialization, and otherwise call the derived OnReading or OnWriting under one per-instance
 * lock. The duplex class adds a typed Write and a CanRead setting, and its non-generic interface
 * members cast or forward to the typed ones. The init and deinit hooks do nothing, and
 * PostSubcomponentsInit returns true.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Core
{
    public abstract class DuplexMeasurementChannelBase<TDataType, TChannelDataType> : MeasurementChannelBase<TChannelDataType>, IDuplexMeasurementChannel<TDataType, TChannelDataType>
        where TChannelDataType : Common.IChannelData
    {
        [Property("CanRead", "CanRead", "General", "CanReadDescription", SortOrder = 5)]
        public bool CanRead { get; set; }

        public void Write(TDataType data)
        {
            if (!IsInitialized)
            {
                throw new Exceptions.NotInitializedException(UniqueID, "Write", Name);
            }
            lock (AccessLock)
            {
                OnWriting(data);
            }
        }

        void IDuplexMeasurementChannel.Write(object data)
        {
            // A wrongly typed argument fails at this cast.
            Write((TDataType)data);
        }

        protected abstract void OnWriting(TDataType data);
    }

    public abstract class MeasurementChannelBase<TType> : InitializableComposableBase, IMeasurementChannel<TType>
        where TType : Common.IChannelData
    {
        /// <summary>
        /// Shared by Read and Write, so a read and a write on the same channel never run at the
        /// same time.
        /// </summary>
        protected readonly object AccessLock = new object();

        /// <summary>
        /// First sort order of the bit settings that derived digital channels add to the properties.
        /// </summary>
        protected const uint DigitalInPropertySortOrder = 100;

        public TType Read()
        {
            if (!IsInitialized)
            {
                throw new Exceptions.NotInitializedException(UniqueID, "Read", Name);
            }
            lock (AccessLock)
            {
                return OnReading();
            }
        }

        Common.IChannelData IMeasurementChannel.Read()
        {
            // Read takes the same lock again; C# locks are reentrant, so this cannot deadlock.
            lock (AccessLock)
            {
                return Read();
            }
        }

        protected abstract TType OnReading();

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
        }
    }
}
