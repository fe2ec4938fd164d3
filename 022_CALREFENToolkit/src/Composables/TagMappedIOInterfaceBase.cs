/*
 * Adapts a tag-mapped communication service to a name-keyed interface for reading, writing and
 * subscribing to tags. PreSubcomponentsInit creates the service through the abstract factory,
 * hooks its PropertyChanged event and opens it. PreSubcomponentsDeInit unregisters the known tag
 * names, closes the service and drops the reference. Between those two calls, RegisterTag and
 * UnregisterTag keep a count per tag name, so the service registration is removed only when the
 * last registrant leaves. Reads and writes go through the registered tag, and service change
 * notifications reach subscribers keyed by the changed property name; the buffered-write members
 * all throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    public abstract class TagMappedIOInterfaceBase : InitializableComposableBase, ITagMappedIOInterface
    {
        /// <summary>
        /// Called once per PreSubcomponentsInit, and its result must not be null, because the event
        /// is hooked on it without a null check.
        /// </summary>
        protected abstract ITagMappedCommunicationService CreateCommunicationService();

        /// <summary>
        /// Tags accepted by the service, keyed by name, each with the number of RegisterTag calls
        /// still outstanding for it.
        /// </summary>
        private readonly Dictionary<string, RegisteredTag> _tags = new Dictionary<string, RegisteredTag>();
        /// <summary>
        /// Change callbacks per tag name; locked on itself, because service notifications read it
        /// while Subscribe and Unsubscribe may change it.
        /// </summary>
        private readonly Dictionary<string, List<Action>> _subscriptions = new Dictionary<string, List<Action>>();

        /// <summary>
        /// Null before PreSubcomponentsInit and after PreSubcomponentsDeInit; other uses are
        /// null-conditional, so calls in those periods do nothing or return null.
        /// </summary>
        private ITagMappedCommunicationService _communicationService;

        /// <summary>
        /// Pairs the service's tag object with a reference count that starts at 1 for the
        /// registration that created it.
        /// </summary>
        private class RegisteredTag
        {
            public int RefCount { get; private set; } = 1;

            public RegisteredTag(TagMappedCommunicationTag tag)
            {
                Tag = tag;
            }

            public TagMappedCommunicationTag Tag { get; }

            public void AddRef()
            {
                RefCount++;
            }

            /// <summary>
            /// Returns true only when the count reaches zero; for example, after two registrations
            /// the first call leaves 1 and returns false, and the second leaves 0 and returns true.
            /// </summary>
            public bool RemoveRef()
            {
                if(--RefCount == 0)
                    return true;

                return false;
            }
        }

        protected TagMappedIOInterfaceBase()
        {
            var type = ComposableReflector.GetComposableType(GetType());
            Name = type.DisplayName.Localize();
        }

        /// <summary>
        /// Only the eight listed types are handled; any other type, or a missing service, leaves
        /// tag null, so nothing is recorded and GetTag and WriteTag later reject the name.
        /// </summary>
        public void RegisterTag(string name, Type type, bool writable)
        {
            TagMappedCommunicationTag tag = null;
            if (type == typeof (string))
                tag = _communicationService?.RegisterTag<string>(name, writable);
            else if (type == typeof (string[]))
                tag = _communicationService?.RegisterTag<string[]>(name, writable);
            else if (type == typeof (double))
                tag = _communicationService?.RegisterTag<double>(name, writable);
            else if (type == typeof (double[]))
                tag = _communicationService?.RegisterTag<double[]>(name, writable);
            else if (type == typeof (int))
                tag = _communicationService?.RegisterTag<int>(name, writable);
            else if (type == typeof (uint))
                tag = _communicationService?.RegisterTag<uint>(name, writable);
            else if (type == typeof (bool))
                tag = _communicationService?.RegisterTag<bool>(name, writable);
            else if (type == typeof (DateTime))
                tag = _communicationService?.RegisterTag<DateTime>(name, writable);

            // A repeated name only raises the count and keeps the first tag object, even though
            // the service's RegisterTag is called again.
            if (tag != null)
            {
                if (_tags.TryGetValue(name, out var registered))
                    registered.AddRef();
                else
                    _tags.Add(name, new RegisteredTag(tag));
            }
        }

        /// <summary>
        /// Unknown names are ignored; the service unregistration happens only when the count
        /// reaches zero.
        /// </summary>
        public void UnregisterTag(string name)
        {
            if (_tags.TryGetValue(name, out var registered))
            {
                if(registered.RemoveRef())
                {
                    _tags.Remove(name);
                    _communicationService?.UnregisterTag(name);
                }
            }
        }

        /// <summary>
        /// The tag's own stored type selects the generic Read call, and the result is returned
        /// boxed; the read uses refresh = false.
        /// </summary>
        public object GetTag(string name)
        {
            if (!_tags.TryGetValue(name, out var registered))
                throw new ArgumentException("Invalid tag name: \"" + name + "\"");

            var tag = registered.Tag;

            if (tag.Type == typeof (string))
                return _communicationService?.Read<string>(tag.Name, false);
            if (tag.Type == typeof (string[]))
                return _communicationService?.Read<string[]>(tag.Name, false);
            if (tag.Type == typeof (double))
                return _communicationService?.Read<double>(tag.Name, false);
            if (tag.Type == typeof (double[]))
                return _communicationService?.Read<double[]>(tag.Name, false);
            if (tag.Type == typeof (int))
                return _communicationService?.Read<int>(tag.Name, false);
            if (tag.Type == typeof (uint))
                return _communicationService?.Read<uint>(tag.Name, false);
            if (tag.Type == typeof (bool))
                return _communicationService?.Read<bool>(tag.Name, false);
            if (tag.Type == typeof (DateTime))
                return _communicationService?.Read<DateTime>(tag.Name, false);

            // Reached only for a type outside the eight that RegisterTag accepts.
            throw new NotSupportedException($"Unsupported tag type: {tag.Type}");
        }

        public void WriteTag(string name, object value)
        {
            if (!_tags.TryGetValue(name, out var registered))
                throw new ArgumentException("Invalid tag name: \"" + name + "\"");

            // The value is passed on as an object without a type check; any conversion is left to
            // the service.
            _communicationService?.Write(registered.Tag.Name, value);
        }

        /// <summary>
        /// Buffered writing is not offered, so this property and the three methods below all throw
        /// NotSupportedException.
        /// </summary>
        public bool BufferedWriteEnabled => throw new NotSupportedException("Buffered write is not supported.");

        public void DisableBufferedWrite()
        {
            throw new NotSupportedException("Buffered write is not supported.");
        }

        public void EnableBufferedWrite()
        {
            throw new NotSupportedException("Buffered write is not supported.");
        }

        public void Flush()
        {
            throw new NotSupportedException("Buffered write is not supported.");
        }

        /// <summary>
        /// Adding the same callback twice makes it run twice for each change.
        /// </summary>
        public void Subscribe(string name, Action onChange)
        {
            lock(_subscriptions)
            {
                if(_subscriptions.TryGetValue(name, out var subscribers))
                    subscribers.Add(onChange);
                else
                    _subscriptions.Add(name, new List<Action>{ onChange });
            }
        }

        public void Unsubscribe(string name, Action onChange)
        {
            lock(_subscriptions)
            {
                if(!_subscriptions.TryGetValue(name, out var subscribers))
                    return;

                if(subscribers.Count == 1)
                    _subscriptions.Remove(name);
                else
                    subscribers.Remove(onChange);
            }
        }

        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        /// <summary>
        /// Each name held in _tags is unregistered from the service before the service is closed;
        /// clearing the field afterwards turns later calls into no-ops.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            foreach(var tagName in _tags.Keys)
                _communicationService?.UnregisterTag(tagName);

            _communicationService?.Close();
            _communicationService = null;
        }

        /// <summary>
        /// The handler is hooked before Open, so any change raised while the service opens already
        /// reaches subscribers.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            _communicationService = CreateCommunicationService();
            _communicationService.PropertyChanged += CommunicationService_PropertyChanged;
            _communicationService.Open();
        }

        /// <summary>
        /// PropertyName is matched against the tag names used in Subscribe; the list is copied
        /// under the lock and invoked outside it, so a callback can subscribe or unsubscribe
        /// without changing the list being iterated.
        /// </summary>
        private void CommunicationService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            List<Action> subscriptions;

            lock (_subscriptions)
            {
                if(!_subscriptions.TryGetValue(e.PropertyName, out subscriptions))
                    return;

                subscriptions = subscriptions.ToList();
            }

            foreach(var subscription in subscriptions)
                subscription();
        }
    }
}
