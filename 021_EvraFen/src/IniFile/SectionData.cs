using System;
using System.Collections.Generic;

namespace EvraFen.IniFile
{
    /// <summary>
    /// Represents a section of an ini file with comments, key values
    /// and a cloneable interface for duplicating objects if desired.
    /// </summary>
    public class SectionData : ICloneable
    {
        /// <summary>
        /// Represents the key values of this file section.
        /// </summary>
        private KeyDataCollection _keyDataCollection;

        /// <summary>
        /// The name of the section.
        /// </summary>
        private string _sectionName;

        /// <summary>
        /// The list of comments above this section.
        /// </summary>
        private List<string> _comments;

        /// <summary>
        /// Initializes the section of - this - data.
        /// </summary>
        /// <param name="sectionName">The name of this section.</param>
        public SectionData(string sectionName)
        {
            // Comments and keys start empty, so neither is null after construction.
            _comments = new List<string>();
            _keyDataCollection = new KeyDataCollection();
            SectionName = sectionName;
        }

        /// <summary>
        /// Creates a distinct copy of the given SectionData.
        /// </summary>
        /// <param name="ori">The original SectionData to copy</param>
        public SectionData(SectionData ori)
        {
            // The comment list is copied. The keys are copied through KeyDataCollection's own copy
            // constructor.
            _comments = new List<string>(ori._comments);
            _keyDataCollection = new KeyDataCollection(ori._keyDataCollection);
            SectionName = ori.SectionName;
        }

        /// <summary>
        /// Gets or sets the name of the section.
        /// </summary>
        public string SectionName
        {
            get
            {
                return _sectionName;
            }
            set
            {
                // An empty name is stored as null, so SectionName is never an empty string.
                // Whitespace-only names are kept.
                _sectionName = (!string.IsNullOrEmpty(value) ? value : null);
            }
        }

        /// <summary>
        /// Gets or sets the comments. This is the set of all comments
        /// that appear above this section. Each comment is an element of the
        /// generic.List object.
        /// </summary>
        public List<string> Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                // The assigned list is copied, so later edits to it do not reach this section.
                // Assigning null throws ArgumentNullException.
                _comments = new List<string>(value);
            }
        }

        /// <summary>
        /// Gets or sets the keys. This is all the key/value pairs that a section has to offer.
        /// </summary>
        public KeyDataCollection Keys
        {
            get { return _keyDataCollection; }
            // Unlike Comments, this setter keeps the given reference without copying it.
            set { _keyDataCollection = value; }
        }

        /// <summary>
        /// Gets or sets the value based on the given keyName.
        /// </summary>
        public string this[string keyName]
        {
            get
            {
                if (Keys.ContainsKey(keyName))
                {
                    return Keys[keyName];
                }

                // Unknown keys read as null.
                return null;
            }
            set
            {
                // Setting an unknown key does nothing, because this indexer never adds keys.
                if (!Keys.ContainsKey(keyName))
                {
                    return;
                }

                Keys[keyName] = value;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a deep copy of this object. You can totally rely
        /// on this method to create a new object without any references
        /// to this one.
        /// </summary>
        public object Clone()
        {
            SectionData data = new SectionData(this);
            return data;
        }

        #endregion ICloneable Members
    }
}
