/*
 * Shared base for J1939 messages: it holds priority, PGN, source and a Data buffer, and defines
 * the OnParse and OnUpdate pair that subclasses fill in to decode Data after construction and to
 * encode their fields before sending.
 */
using RalsaRo.CAN.Core;

namespace RalsaRo.CAN.Messages
{
    public abstract class CANMessageBase : ICANMessage
    {
        protected abstract void OnParse();
        protected abstract void OnUpdate();

        /// <summary>
        /// For outgoing messages: Data starts as eight zero bytes and OnParse is not called;
        /// OnUpdate fills the buffer later.
        /// </summary>
        protected CANMessageBase(byte priority, uint pgn, byte source)
        {
            this.Priority = priority;
            this.PGN = pgn;
            this.Source = source;
            this.Data = new byte[8];
        }

        /// <summary>
        /// For received or preset messages: the caller's array becomes Data as is, and OnParse runs
        /// at once, before any subclass constructor body has set its own fields.
        /// </summary>
        protected CANMessageBase(byte priority, uint pgn, byte source, byte[] data)
        {
            this.Priority = priority;
            this.PGN = pgn;
            this.Source = source;
            this.Data = data;
            this.OnParse();
        }

        public byte[] Data { get; }

        public byte Priority { get; }

        public uint PGN { get; }

        public byte Source { get; }

        /// <summary>
        /// MessageFactory.CreateMessage calls this before serializing, so Data reflects the
        /// message's current fields.
        /// </summary>
        public void UpdateData()
        {
            OnUpdate();
        }

        public override string ToString()
        {
            return string.Format("[J1939 | Priority: {0:X} | PGN: {1:X} | Source: {2:X} | Data: {3}]", Priority, PGN, Source, this.Data.ToHexString());
        }
    }
}
