using System;

namespace CALREFEN.Common
{
    /// <summary>
    /// This attribute holds help information for an <see cref="Enum"/> member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class HelpAttribute : Attribute
    {
        /// <summary>
        /// Gets the help.
        /// </summary>
        public string Help { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpAttribute"/> class.
        /// </summary>
        /// <param name="help">The help.</param>
        public HelpAttribute(string help)
        {
            // AttributeUsage allows every target, not only enum members; the text is fixed once
            // the attribute is built.
            Help = help;
        }
    }
}
