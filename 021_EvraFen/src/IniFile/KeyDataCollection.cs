using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.IniFile
{
    /// <summary>
    /// The keys of one section of an ini file, in the order they were added.
    /// </summary>
    public class KeyDataCollection : ICloneable, IEnumerable<KeyData>
    {
        private readonly List<KeyData> _keys = new List<KeyData>();

        public KeyDataCollection()
        {
        }

        /// <summary>
        /// Creates a distinct copy of the given keys.
        /// </summary>
        public KeyDataCollection(KeyDataCollection ori)
        {
            _keys = ori._keys.Select(key => new KeyData(key)).ToList();
        }

        /// <summary>
        /// Gets the value of a key (null if there is no such key), or sets it, adding the key if it is missing.
        /// </summary>
        public string this[string keyName]
        {
            get { return GetKeyData(keyName)?.Value; }
            set
            {
                KeyData key = GetKeyData(keyName);
                if (key == null)
                {
                    AddKey(new KeyData(keyName, value));
                }
                else
                {
                    key.Value = value;
                }
            }
        }

        public bool ContainsKey(string keyName)
        {
            return GetKeyData(keyName) != null;
        }

        public KeyData GetKeyData(string keyName)
        {
            return _keys.FirstOrDefault(key => key.Name == keyName);
        }

        /// <summary>
        /// Adds the key, or replaces the value of a key with the same name.
        /// </summary>
        public void AddKey(KeyData keyData)
        {
            KeyData key = GetKeyData(keyData.Name);
            if (key == null)
            {
                _keys.Add(keyData);
            }
            else
            {
                key.Value = keyData.Value;
            }
        }

        public object Clone()
        {
            return new KeyDataCollection(this);
        }

        public IEnumerator<KeyData> GetEnumerator()
        {
            return _keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
