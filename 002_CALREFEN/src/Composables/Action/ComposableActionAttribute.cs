/*
 * Marks a method as a composable action and carries its description: a name and display name that
 * are both required, an optional description, and three flags that the caller can set as named
 * attribute arguments.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Composables.Action
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ComposableActionAttribute : Attribute, IComposableActionDescription
    {
        public ComposableActionAttribute(string name, string displayName) : this(name, displayName, null)
        {
        }

        public ComposableActionAttribute(string name, string displayName, string description)
        {
            // A blank or whitespace-only name counts as missing, so both checks throw
            // ArgumentNullException even when the string is not null.
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            if (String.IsNullOrWhiteSpace(displayName))
                throw new ArgumentNullException(nameof(displayName));

            Name = name;
            DisplayName = displayName;
            Description = description;

            // IsVisible is the only flag given a default here; IsServiceModeOnly and
            // InInitializedStateOnly stay false unless set.
            IsVisible = true;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public bool IsServiceModeOnly { get; set; }

        public bool InInitializedStateOnly { get; set; }

        public bool IsVisible { get; set; }

        public override string ToString()
        {
            return "Composable action '" + DisplayName + "'" + Description.ConditionalIfIsNullOrEmpty(" (" + Description + ")", "");
        }
    }
}
