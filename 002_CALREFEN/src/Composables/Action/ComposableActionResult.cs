using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Composables.Action
{
    public class ComposableActionResult : IComposableActionMessageResult, IComposableActionResult, IComposableActionFileResult
    {
        /// <summary>
        /// isConfigurationModified defaults to true, so callers must pass false for read-only
        /// actions.
        /// </summary>
        public ComposableActionResult(bool isSuccessful,
            string caption = null, string message = null,
            bool isConfigurationModified = true, NamedByteData file = null)
        {
            IsSuccessful = isSuccessful;
            Caption = caption;
            Message = message;
            IsConfigurationModified = isConfigurationModified;
            File = file;
        }

        /// <summary>
        /// A result that hands data on as its file, for example a configuration read from the
        /// hardware. message and detail become caption and message. With suppressFurtherMessages
        /// set no caption is given, so no message box follows and the data is offered for saving.
        /// </summary>
        public ComposableActionResult(bool isSuccessful, string message, string detail,
            NamedByteData data, bool suppressFurtherMessages)
            : this(isSuccessful, suppressFurtherMessages ? null : message, detail, false, data)
        {
        }

        public bool IsSuccessful { get; }
        public bool IsConfigurationModified { get; }

        public string Caption { get; }
        public string Message { get; }

        public NamedByteData File { get; }
    }
}
