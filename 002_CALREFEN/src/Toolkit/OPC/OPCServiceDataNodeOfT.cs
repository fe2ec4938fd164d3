/*
 * Typed variant of the service data node that reads through the service's generic Read and writes
 * TType values. Its GetValue, SetValue and DataChanged hide the base members rather than override
 * them, so which member runs depends on the static type of the reference. A writable instance
 * attaches a second handler alongside the base one, so each matching service change raises both
 * the untyped and the typed DataChanged.
 */
using CALREFEN.Common.Utility;
using System;

namespace CALREFEN.Toolkit.OPC
{
    public class OPCServiceDataNode<TType> : OPCServiceDataNode
    {
        public OPCServiceDataNode(IOPCAsyncNodeService service, OPCCategoryNode parentNode, string name, bool writable = false)
            : base(service, parentNode, name, typeof(TType), writable)
        {
        }

        public OPCServiceDataNode(IOPCAsyncNodeService service, OPCCategoryNode parentNode, string name, TType value, bool writable = false)
            : base(service, parentNode, name, typeof(TType), value, writable)
        {
        }

        public new TType GetValue()
        {
            return Service.Read<TType>(FullName);
        }

        public void SetValue(TType value)
        {
            Service.EnqueueWrite(FullName, value);
        }

        public override void Register()
        {
            // The base call declares the name to the service, and attaches the base handler,
            // before the typed handler is attached.
            base.Register();
            if (IsWritable)
            {
                Service.DataChanged += OnServiceDataChanged;
            }
        }

        public override void Unregister()
        {
            // This mirrors Register in reverse: the typed handler is detached first, then the base
            // detaches its handler and unregisters the name.
            if (IsWritable)
            {
                Service.DataChanged -= OnServiceDataChanged;
            }

            base.Unregister();
        }

        public new event EventHandler<EventArgs<TType>> DataChanged;

        private void OnServiceDataChanged(object sender, EventArgs<string> e)
        {
            if (e.Value.Equals(FullName))
            {
                // This call resolves to the typed GetValue declared in this class.
                OnDataChanged(GetValue());
            }
        }

        private void OnDataChanged(TType newValue)
        {
            var handler = DataChanged;
            if (handler != null)
            {
                handler(this, new EventArgs<TType>(newValue));
            }
        }
    }
}
