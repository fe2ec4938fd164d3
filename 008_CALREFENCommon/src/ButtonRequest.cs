using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.UI;
using Key = System.Windows.Input.Key;

namespace CALREFEN.Common
{
    /// <summary>
    /// Asks for a button placed in the button group named by group, with a caption and a shortcut
    /// made of Key plus ModifierKeys.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class ButtonRequest : InputRequestBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonRequest"/> class.
        /// </summary>
        /// <param name="group">The group that is used to assign the button to a button group.</param>
        /// <param name="caption">Caption of the button.</param>
        /// <param name="key">The shortcut key.</param>
        /// <param name="keyModifiers">The shortcut key modifiers.</param>
        public ButtonRequest(string group, string caption, Key key, ModifierKeys keyModifiers, InputRequestScope scope)
            : base(group, scope) 
        {
            // scope goes to the base unchanged; caption, key and modifiers are fixed after
            // construction and are serialized with the request.
            this.Caption = caption;
            this.Key = key;
            this.KeyModifiers = keyModifiers;
        }
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Gets the caption of the button.
        /// </summary>
        [DataMember]
        public string Caption { get; private set; }

        /// <summary>
        /// Gets the shortcut key.
        /// </summary>
        [DataMember]
        public Key Key { get; private set; }

        /// <summary>
        /// Gets the shortcut key modifiers.
        /// </summary>
        [DataMember]
        public ModifierKeys KeyModifiers { get; private set; }

        #endregion //Properties
    }
}
