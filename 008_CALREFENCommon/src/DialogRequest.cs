using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.UI;

namespace CALREFEN.Common
{
    /// <summary>
    /// Message box request; the shorter constructor uses MessageDialogStyle.Info. In ButtonLabels,
    /// index 0 is the Ok button and index 1 the Cancel button; any further labels are extra buttons
    /// given by caption only.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class DialogRequest : InputRequestBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new info <see cref="DialogRequest"/> for all clients, without extra button labels.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="title">Title of the message.</param>
        /// <param name="message">The message.</param>
        public DialogRequest(string group, string title, string message)
            : this(group, title, message, MessageDialogStyle.Info, InputRequestScope.Global)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogRequest"/> class.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="title">Title of the message.</param>
        /// <param name="message">The message.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="buttonLabels">All button labels. The first button is the default Ok button, the second one the Cancel button, and all following buttons may be defined by Caption only.</param>
        public DialogRequest(string group, string title, string message, InputRequestScope scope, params string[] buttonLabels)
            : this(group, title, message, MessageDialogStyle.Info, scope, buttonLabels)
        {
        }

        /// <summary>
        /// Initializes a new info <see cref="DialogRequest"/> without a group, with localizable texts.
        /// </summary>
        /// <param name="title">Title of the message.</param>
        /// <param name="message">The message.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="buttons">All button labels, as in the other constructors.</param>
        public DialogRequest(LocalizableText title, LocalizableText message, InputRequestScope scope, params LocalizableText[] buttons)
            : this(null, title, message, scope, buttons.Select(x => (string)x).ToArray())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogRequest"/> class.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="title">Title of the message.</param>
        /// <param name="message">The message.</param>
        /// <param name="style">The dialog style.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="buttonLabels">All button labels. The first button is the default Ok button, the second one the Cancel button, and all following buttons may be defined by Caption only.</param>
        public DialogRequest(string group, string title, string message, MessageDialogStyle style, InputRequestScope scope, params string[] buttonLabels)
            : base(group, scope)
        {
            this.Title = title;
            this.Message = message;
            this.Style = style;
            // The params array is stored as passed, not copied. Calling without labels gives an
            // empty array; null arrives only when passed explicitly.
            this.ButtonLabels = buttonLabels;

            // Ok and Cancel are shown and the waiting animation hidden by default; callers change
            // these after construction. DefaultButtonIndex starts at 0 and CancelButtonIndex at -1
            // unless set.
            this.ShowOkButton = true;
            this.ShowCancelButton = true;
            this.ShowWaitingAnimation = false;
        }
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        [DataMember]
        public string Title { get; private set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        [DataMember]
        public string Message { get; private set; }

        /// <summary>
        /// Gets the dialog style.
        /// </summary>
        [DataMember]
        public MessageDialogStyle Style { get; private set; }

        /// <summary>
        /// Gets the button labels.
        /// </summary>
        [DataMember]
        public string[] ButtonLabels { get; private set; }

        /// <summary>
        /// Gets or sets the index for the button which is pressed when pressing "Enter"
        /// </summary>
        [DataMember]
        public int DefaultButtonIndex { get; set; }

        /// <summary>
        /// Gets or sets the index for the button which is automatically invented when closing the request
        /// </summary>
        [DataMember]
        public int CancelButtonIndex { get; set; } = -1;

        /// <summary>
        /// Gets or sets a value indicating whether to show ok button.
        /// </summary>
        [DataMember]
        public bool ShowOkButton { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show cancel button.
        /// </summary>
        [DataMember]
        public bool ShowCancelButton { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show a waiting animation for a
        /// process to be waited for.
        /// </summary>
        [DataMember]
        public bool ShowWaitingAnimation { get; set; }
        #endregion //Properties
    }
}
