/*
 * Generic event data for an interaction directed at the entity identified by TargetEntity,
 * carrying a state of any type and a timeout. Exception and Canceled are not constructor arguments
 * and start as null and false.
 */
using System;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Serializable covers the TState field too, so a state type that cannot be serialized makes
    /// serializing these arguments fail.
    /// </summary>
    [Serializable]
    public class InteractionEventArgs<TState> : EventArgs
    {
        private TState stateField;
        private TimeSpan timeOutField;
        private Exception exception;
        private bool canceledFiled;
        private Guid targetEntityField;

        public TState State
        {
            get { return stateField; }
            set { stateField = value; }
        }

        public TimeSpan TimeOut
        {
            get { return timeOutField; }
            set { timeOutField = value; }
        }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        public Guid TargetEntity
        {
            get { return targetEntityField; }
            set { targetEntityField = value; }
        }
        public bool Canceled
        {
            get { return canceledFiled; }
            set { canceledFiled = value; }
        }

        public InteractionEventArgs(TState state, TimeSpan timeout, Guid targetEntity)
        {
            State = state;
            TimeOut = timeout;
            TargetEntity = targetEntity;
        }
        /// <summary>
        /// With no timeout argument, TimeOut becomes TimeSpan.MaxValue.
        /// </summary>
        public InteractionEventArgs(TState state, Guid targetEntity) :
            this(state, TimeSpan.MaxValue, targetEntity)
        {
        }
    }
}
