using System;
using System.ComponentModel;

namespace CALREFEN.Babel
{
    /// <summary>
    /// Class LocalizedDescriptionAttribute.
    /// Implements the <see cref="System.ComponentModel.DescriptionAttribute" />
    /// </summary>
    /// <seealso cref="System.ComponentModel.DescriptionAttribute" />
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedDescriptionAttribute" /> class.
        /// </summary>
        /// <param name="description">The localizable description text to store in this attribute.</param>
        public LocalizedDescriptionAttribute(string description)
            : base(description)
        {
        }

        /// <summary>
        /// Gets the non localized description.
        /// </summary>
        public string NonLocalizedDescription => DescriptionValue;

        /// <summary>
        /// Gets the description stored in this attribute.
        /// </summary>
        /// <returns>The localized description stored in this attribute.</returns>
        public override string Description => DescriptionValue.Localize();
    }
}
