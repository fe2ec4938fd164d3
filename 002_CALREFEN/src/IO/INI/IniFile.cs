/*
 * Keeps INI content in memory: KeyData holds one key's name, value and comment lines, and
 * SectionData holds a section's name, comment lines and a KeyDataCollection of its keys. Both
 * classes implement Clone through copy constructors, and each copy gets its own comment list.
 * ParsingException is an Exception subclass with the three usual constructors.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.IO.INI
{
    public class KeyData : ICloneable
    {
        private List<string> _comments;
        
        private string _value;
        
        private string _keyName;

        /// <summary>
        /// A new key starts with an empty value and no comments. The name given here is stored
        /// without the empty check that the KeyName setter applies.
        /// </summary>
        public KeyData(string keyName)
        {
            _comments = new List<string>();
            _value = string.Empty;
            _keyName = keyName;
        }

        public KeyData(KeyData ori)
        {
            _value = ori._value;
            _keyName = ori._keyName;
            _comments = new List<string>(ori._comments);
        }


        public List<string> Comments
        {
            get => _comments;
            // Stores a copy of the given list, so later changes to the caller's list do not reach
            // this object.
            set => _comments = new List<string>(value);
        }

        public string Value
        {
            get => _value;
            set => _value = value;
        }

        public string KeyName
        {
            get => _keyName;
            set
            {
                // A null or empty name is ignored and the old name is kept.
                if (!string.IsNullOrEmpty(value))
                    _keyName = value;
            }
        }

        public object Clone()
        {
            return new KeyData(this);
        }
    }

    public class ParsingException : Exception
    {
        public ParsingException() { }
        public ParsingException(string msg) : base(msg) { }
        public ParsingException(string msg, Exception innerException):base(msg, innerException) {}
    }

    public class SectionData : ICloneable
    {
        private List<string> _comments;
        
        private KeyDataCollection _keyDataCollection;
        
        private string _sectionName;

        public SectionData(string sectionName)
        {
            _comments = new List<string>();
            _keyDataCollection = new KeyDataCollection();
            // Goes through the SectionName setter, so an empty name is stored as null.
            this.SectionName = sectionName;
        }

        public SectionData(SectionData ori)
        {
            _comments = new List<string>(ori._comments);
            _keyDataCollection = new KeyDataCollection(ori._keyDataCollection);
            _sectionName = ori._sectionName;
        }
        
        public string SectionName
        {
            get => _sectionName;
            set => _sectionName = !string.IsNullOrEmpty(value) ? value : null;
        }

        public List<string> Comments
        {
            get => _comments;
            set => _comments = new List<string>(value);
        }

        public KeyDataCollection Keys
        {
            get => _keyDataCollection;
            set => _keyDataCollection = value;
        }

        public string this[string keyName]
        {
            // An absent key reads as null and never reaches the collection indexer.
            get => this.Keys.ContainsKey(keyName) ? this.Keys[keyName] : null;
            set
            {
                // Adds the key first so the following assignment always has an entry to set.
                if (!this.Keys.ContainsKey(keyName))
                    this.Keys.AddKey(keyName);
                
                this.Keys[keyName] = value;
            }
        }
        
        public object Clone()
        {
            return new SectionData(this);
        }
    }
}
