using System;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// One named, typed value of a tag-mapped IO interface. A tag created with a configuration reads,
    /// writes and registers through the IO interface of that configuration.
    /// </summary>
    public class TagMappedCommunicationTag
    {
        private readonly ITagMappedIOConfiguration _configuration;
        private readonly Action _changed;

        public TagMappedCommunicationTag(ITagMappedIOConfiguration configuration, string name, Type type, bool isWriteable)
        {
            _configuration = configuration;
            Name = name;
            Type = type;
            IsWriteable = isWriteable;
            _changed = () => OnChange?.Invoke();
        }

        public string Name { get; }

        public Type Type { get; }

        public bool IsWriteable { get; }

        /// <summary>
        /// Called when the value of the registered tag changes.
        /// </summary>
        public Action OnChange { get; set; }

        private ITagMappedIOInterface IOInterface =>
            _configuration?.IOInterface ?? throw new InvalidOperationException($"Tag '{Name}' has no IO interface.");

        public void Register()
        {
            IOInterface.RegisterTag(Name, Type, IsWriteable);
            IOInterface.Subscribe(Name, _changed);
        }

        public void Unregister()
        {
            IOInterface.Unsubscribe(Name, _changed);
            IOInterface.UnregisterTag(Name);
        }

        public object Read() => IOInterface.GetTag(Name);

        public void Write(object value) => IOInterface.WriteTag(Name, value);
    }
}
