using System;
using System.Collections;
using System.Collections.Generic;

namespace CALREFEN.IO.INI
{
    /// <summary>
    /// The keys of one INI section, in file order. A missing key reads as null; writing a missing
    /// key adds it.
    /// </summary>
    public class KeyDataCollection : IEnumerable<KeyData>, ICloneable
    {
        private readonly List<KeyData> _keys = new List<KeyData>();

        public KeyDataCollection()
        {
        }

        public KeyDataCollection(KeyDataCollection ori)
        {
            foreach (var key in ori)
                _keys.Add(new KeyData(key.KeyName) { Value = key.Value, Comments = key.Comments });
        }

        public int Count => _keys.Count;

        public string this[string keyName]
        {
            get => GetKeyData(keyName)?.Value;
            set
            {
                if (!ContainsKey(keyName))
                    AddKey(keyName);
                GetKeyData(keyName).Value = value;
            }
        }

        /// <summary>
        /// Adds an empty key; returns false if the key is already there.
        /// </summary>
        public bool AddKey(string keyName)
        {
            if (ContainsKey(keyName))
                return false;
            _keys.Add(new KeyData(keyName));
            return true;
        }

        /// <summary>
        /// Adds the key with the given value; returns false and leaves the value as it is if the
        /// key is already there.
        /// </summary>
        public bool AddKey(string keyName, string keyValue)
        {
            if (!AddKey(keyName))
                return false;
            GetKeyData(keyName).Value = keyValue;
            return true;
        }

        /// <summary>
        /// Adds the key, or replaces the key of the same name.
        /// </summary>
        public void SetKeyData(KeyData data)
        {
            int index = _keys.FindIndex(k => k.KeyName == data.KeyName);
            if (index < 0)
                _keys.Add(data);
            else
                _keys[index] = data;
        }

        public bool ContainsKey(string keyName) => GetKeyData(keyName) != null;

        public KeyData GetKeyData(string keyName) => _keys.Find(k => k.KeyName == keyName);

        public IEnumerator<KeyData> GetEnumerator() => _keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public object Clone() => new KeyDataCollection(this);
    }
}
