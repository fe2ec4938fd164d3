/*
 * Category that creates, registers and tracks OPC triggers in its own private list. Adding a
 * trigger registers it at once, and removal acts only on triggers this category holds. Register
 * and Unregister walk the list without clearing it, so the same triggers can be registered again.
 */
using System.Collections.Generic;

namespace CALREFEN.Toolkit.OPC
{
    public class TriggerOPCCategoryNode : OPCServiceCategoryNode
    {
        private readonly List<OPCTrigger> _trigger;

        public TriggerOPCCategoryNode(IOPCAsyncNodeService service, OPCCategoryNode parentNode, string category)
            : base(service, parentNode, category)
        {
            _trigger = new List<OPCTrigger>();
        }

        public OPCTrigger AddTrigger(string name)
        {
            var trigger = new OPCTrigger(Service, this, name);
            trigger.Register();
            _trigger.Add(trigger);
            return trigger;
        }

        public void RemoveTrigger(OPCTrigger trigger)
        {
            // Unknown triggers are ignored, so removing the same trigger twice does nothing the
            // second time.
            if (!_trigger.Contains(trigger))
            {
                return;
            }
            trigger.Unregister();
            _trigger.Remove(trigger);
        }

        public override void Register()
        {
            foreach (var trigger in _trigger)
            {
                trigger.Register();
            }
        }

        public override void Unregister()
        {
            foreach (var trigger in _trigger)
            {
                trigger.Unregister();
            }
        }
    }
}
