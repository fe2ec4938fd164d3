using System;
using System.Collections.Generic;

namespace EvraFen.IniFile
{
    /// <summary>
    /// Represents an entry of KeyName = Value in one section of the ini file
    /// </summary>
    public class KeyData : ICloneable
    {
        /// <summary>
        /// Initializes an instance of <see cref="KeyData"/>
        /// </summary>
        /// <param name="name">The name of the key (without the '=')</param>
        public KeyData(string name) : this(name, null) { }

        /// <summary>
        /// Gets or sets the comments, this is the the lines in the ini file before
        /// this key that are comments.
        /// </summary>
        public List<string> Comments { get; set; } = new List<string>();

        /// <summary>
        /// Initializes an instance of <see cref="KeyData"/>
        /// </summary>
        /// <param name="name">The name of the key (without the '=')</param>
        /// <param name="value">The value of the key</param>
        public KeyData(string name, string value)
        {
            // A key created from a name alone has a null Value.
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gets or sets the name of the key
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Creates a copy of the given <see cref="KeyData"/>.
        /// </summary>
        /// <param name="original">The original key data to copy</param>
        public KeyData(KeyData original)
        {
            Name = original.Name;
            Value = original.Value;
            // The comment list is copied, so editing one key's comments leaves the other's intact.
            // A null list becomes an empty one.
            Comments = original.Comments != null ? new List<string>(original.Comments) : new List<string>();
        }

        #region ICloneable Members

        public object Clone()
        {
            // Goes through the copy constructor, so the copy gets its own Comments list.
            KeyData data = new KeyData(this);
            return data;
        }

        #endregion ICloneable Members
    }
}
