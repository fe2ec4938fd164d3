using System;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Thrown when profile can not be created due to missing plugin
    /// </summary>
    [Serializable]
    public class MissingComposablePluginException : ComposableBuilderException
    {
        /// <summary>
        /// Kind of missing component extracted from the failed profile
        /// </summary>
        public string ComposableKind { get; set; }

        /// <summary>
        /// Name of the type of the missing component extracted from the failed profile
        /// </summary>
        public string ComposableType { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="reason">Failure reason</param>
        public MissingComposablePluginException(string reason) : base(reason)
        { }

        /// <summary>
        /// Extended constructor
        /// </summary>
        /// <param name="reason">Failure reason</param>
        /// <param name="guid">Profile guid</param>
        public MissingComposablePluginException(string reason, Guid guid) : base(reason, guid)
        { }
    }
}
