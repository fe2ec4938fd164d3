/*
 * Defines a category attribute whose text is shown exactly as written, because the localization
 * hook hands back its input unchanged.
 */
using System;
using System.ComponentModel;

namespace CALREFEN.Common
{
    /// <inheritdoc />
    /// <summary>Category attribute without translation by default.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CategoryAttribute : System.ComponentModel.CategoryAttribute
    {
        public CategoryAttribute(string category) : base(category)
        {
        }

        /// <summary>
        /// Returning the value as is skips the base class's lookup of translated category names.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return value;
        }
    }
}
