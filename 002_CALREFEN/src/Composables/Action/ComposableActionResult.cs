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

        public bool IsSuccessful { get; }
        public bool IsConfigurationModified { get; }

        public string Caption { get; }
        public string Message { get; }

        public NamedByteData File { get; }
    }
}
