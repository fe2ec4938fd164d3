/*
 * Holds behaviors and attaches each one to the object the collection itself is attached to.
 * Attaching or detaching the collection attaches or detaches every member, and items added or
 * removed later follow only while an object is present.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace CALREFEN.UI.WPF
{
	public sealed class BehaviorCollection : AttachableCollection<Behavior>
	{
		internal BehaviorCollection()
			: base()
		{ }

		protected override void OnAttached()
		{
			foreach (Behavior behavior in this)
			{
				behavior.Attach(this.AssociatedObject);
			}
		}

		protected override void OnDetaching()
		{
			foreach (Behavior behavior in this)
			{
				behavior.Detach();
			}
		}

		internal override void ItemAdded(Behavior item)
		{
			if (this.AssociatedObject == null)
				return;

			item.Attach(this.AssociatedObject);
		}

		internal override void ItemRemoved(Behavior item)
		{
			if (item.AssociatedObject == null)
				return;

			item.Detach();
		}

		/// <summary>
		/// Freezable cloning needs a fresh, empty instance of this exact type.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new BehaviorCollection();
		}
	}
}
