// Stand-in for the Microsoft.Xaml.Behaviors package (not served here): only the members the
// project calls. Behaviors and trigger actions attach to an element through Interaction.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>
    /// Base of behaviors and actions: remembers the object it is attached to.
    /// </summary>
    public abstract class AttachedObjectBase : Animatable, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior : AttachedObjectBase
    {
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject;
    }

    public abstract class TriggerAction : AttachedObjectBase
    {
        public void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    /// <summary>
    /// Action on Target, or with no Target set, on the object the trigger is attached to.
    /// </summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction where T : class
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register(nameof(TargetObject), typeof(object), typeof(TargetedTriggerAction<T>));

        public object TargetObject
        {
            get => GetValue(TargetObjectProperty);
            set => SetValue(TargetObjectProperty, value);
        }

        protected T Target => (TargetObject ?? AssociatedObject) as T;
    }

    /// <summary>
    /// Collection that attaches each of its items to the object it is attached to.
    /// </summary>
    public class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject, IAttachedObject
    {
        public AttachableCollection()
        {
            // Items added once the collection is attached are attached at once.
            ((INotifyCollectionChanged)this).CollectionChanged += (sender, e) =>
            {
                if (AssociatedObject == null || e.NewItems == null)
                    return;
                foreach (T item in e.NewItems)
                    item.Attach(AssociatedObject);
            };
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (var item in this)
                item.Attach(dependencyObject);
        }

        public void Detach()
        {
            foreach (var item in this)
                item.Detach();
            AssociatedObject = null;
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    /// <summary>
    /// Invokes its actions when the named event of the associated object is raised.
    /// </summary>
    public class EventTrigger : AttachedObjectBase
    {
        private Delegate _handler;

        public string EventName { get; set; }

        public List<TriggerAction> Actions { get; } = new List<TriggerAction>();

        protected override void OnAttached()
        {
            var eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            if (eventInfo == null)
                return;

            Action<object, object> invoke = (sender, args) => Actions.ForEach(action => action.CallInvoke(args));
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, invoke.Target, invoke.Method);
            eventInfo.AddEventHandler(AssociatedObject, _handler);
            Actions.ForEach(action => action.Attach(AssociatedObject));
        }

        protected override void OnDetaching()
        {
            if (_handler != null)
                AssociatedObject.GetType().GetEvent(EventName)?.RemoveEventHandler(AssociatedObject, _handler);
            Actions.ForEach(action => action.Detach());
        }
    }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        /// <summary>
        /// The element's behaviors, created and attached on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }

            return behaviors;
        }
    }
}
