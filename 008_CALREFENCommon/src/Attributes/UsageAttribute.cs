using System;

namespace CALREFEN.Common.Attributes
{
    /// <summary>
    /// Marks the product domains and feature tags a member is used for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class UsageAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UsageAttribute"/> class.
        /// </summary>
        /// <param name="domains">The domains the member is used in.</param>
        public UsageAttribute(UsageDomains domains)
        {
            Domains = domains;
        }

        /// <summary>
        /// Gets the domains the member is used in.
        /// </summary>
        public UsageDomains Domains { get; private set; }

        /// <summary>
        /// Gets or sets the feature tags of the member.
        /// </summary>
        public string[] Tags { get; set; }
    }
}
