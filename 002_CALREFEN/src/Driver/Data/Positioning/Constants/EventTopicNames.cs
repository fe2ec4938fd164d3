namespace CALREFEN.Driver.Data.Positioning.Constants
{
    /// <summary>
    /// Topic names are matched as exact strings, so any change to a value, including whitespace,
    /// changes which subscribers receive the event.
    /// </summary>
    public class EventTopicNames
    {
        public const string INIT_PREVIEW = "event://CalraLin.Positioning/INIT_PREVIEW";
        public const string PATHEDITOR_VIEW_CLOSED = "event://CalraLin.Positioning/PATHEDITOR_VIEW_CLOSED";
        public const string INIT = "event://CalraLin.Positioning/INIT";
        public const string DE_INIT = "event://CalraLin.Positioning/DE_INIT";
        public const string ERROR = "event://CalraLin.Positioning/ERROR";
        public const string RUN_FINISHED = "event://CalraLin.Positioning/RUN_FINISHED";
        public const string RUN_STARTED = "event://CalraLin.Positioning/RUN_STARTED";
        public const string RUN_STARTING = "event://CalraLin.Positioning/RUN_STARTING";
        public const string RUN_ABORTED = "event://CalraLin.Positioning/RUN_ABORTED";
        public const string ACTION_POSITION_REACHED = "event://CalraLin.Positioning/ACTION_POSITION_REACHED";
        public const string AXIS_POSITION_REACHED = "event://CalraLin.Positioning/AXIS_POSITION_REACHED ";

        public const string APPLY_PATH = "event://CalraLin.Positioning/APPLY_PATH";
        public const string CHANGED_PATH = "event://CalraLin.Positioning/CHANGED_PATH";
    }
}
