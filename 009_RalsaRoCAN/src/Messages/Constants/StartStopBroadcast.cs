namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Controls the messages that are send by the harvest lab.
    /// </summary>
    public enum StartStopBroadcast
    {
        /// <summary>
        /// Stop broadcast of harvest lab messages.
        /// </summary>
        StopBroadcast = 0,

        /// <summary>
        /// Start broadcast of harvest lab messages.
        /// </summary>
        StartBroadcast = 1,

        /// <summary>
        /// Reserved for future assingment by SAE.
        /// </summary>
        Reserved = 2,

        /// <summary>
        /// Take no action.
        /// </summary>
        TakeNoAction = 3
    }
}
