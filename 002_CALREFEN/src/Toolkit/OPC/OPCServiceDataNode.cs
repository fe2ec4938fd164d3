/*
 * Data node whose value lives in an OPC node service, keyed by the node's dotted full name. Reads
 * go straight to the service, while writes are queued. Register declares the name, type and
 * writability to the service. Writable nodes also subscribe to the service's change event, keep
 * only events for their own name and re-raise them with a freshly read value.
 */
using CALREFEN.Common.Utility;
using System;

namespace CALREFEN.Toolkit.OPC
{
    public class OPCServiceDataNode : OPCDataNode
    {
        public OPCServiceDataNode(IOPCAsyncNodeService service, OPCCategoryNode parentNode, string name, Type type, bool writable = false)
            : base(name, parentNode)
        {
            IsWritable = writable;
            Service = service;
            Type = type;
        }

        public OPCServiceDataNode(IOPCAsyncNodeService service, OPCCategoryNode parentNode, string name, Type type, object value, bool writable = false)
            : this(service, parentNode, name, type, writable)
        {
            // This write is queued from the constructor, before Register has declared the name to
            // the service.
            SetValue(value);
        }

        protected IOPCAsyncNodeService Service { get; private set; }

        protected Type Type { get; private set; }

        public bool IsWritable { get; private set; }

        public override object GetValue()
        {
            return Service.Read(FullName);
        }

        /// <summary>
        /// Sealed, so derived types can add typed overloads but cannot override this untyped write.
        /// </summary>
        public sealed override void SetValue(object value)
        {
            Service.EnqueueWrite(FullName, value);
        }

        public event EventHandler<EventArgs<object>> DataChanged;

        public override void Register()
        {
            Service.Register(FullName, Type, IsWritable);
            // Only writable nodes listen for changes, so a read-only node never raises
            // DataChanged.
            if (IsWritable)
            {
                Service.DataChanged += OnServiceDataChanged;
            }
        }

        public override void Unregister()
        {
            // The handler is detached before the name is released from the service.
            if (IsWritable)
            {
                Service.DataChanged -= OnServiceDataChanged;
            }
            Service.Unregister(FullName);
        }

        private void OnServiceDataChanged(object sender, EventArgs<string> e)
        {
            // Every writable node receives every service change, and the event carries the changed
            // full name, so this comparison filters it down to this node.
            if (e.Value.Equals(FullName))
            {
                OnDataChanged(GetValue());
            }
        }

        private void OnDataChanged(object newValue)
        {
            var handler = DataChanged;
            if (handler != null)
            {
                handler(this, new EventArgs<object>(newValue));
            }
        }
    }
}
