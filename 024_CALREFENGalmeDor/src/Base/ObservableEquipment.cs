/*
 * Wraps an equipment object for data binding: it exposes the equipment's initialization state and
 * keeps observable mirror collections of its measurement units and channels. SyncFullCollections
 * brings each mirror in line with the equipment's current collection in three passes: it removes
 * stale wrappers, inserts new ones from ObservableComposable.GetOrCreate, and moves the rest into
 * source order. The combined digital and numerical mirrors are built from the input and output
 * mirrors that were just synced, so they reuse the same wrapper instances. Init, DeInit and
 * ForceDeInit forward to the equipment and raise a change notification for IsInitialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.UI.Model;

namespace CALREFEN.GalmeDor.Base
{
	/// <summary>
	/// Besides the wrapper and the mirrors it holds no state, and every equipment value is read
	/// through Composable on each access.
	/// </summary>
	public class ObservableEquipment : NotifyPropertyChangedImpl
	{
		public ObservableComposable Composable { get; private set; }

		/// <summary>
		/// The cast runs on each access and throws InvalidCastException if the wrapped composable
		/// is not an IEquipment.
		/// </summary>
		public IEquipment Equipment => (IEquipment)Composable.Composable;
		public bool IsInitialized => Equipment.IsInitialized;

		/// <summary>
		/// The constructor creates these mirrors empty, and this class only changes them inside
		/// SyncFullCollections, so they stay empty until that has run once.
		/// </summary>
		public ObservableCollection<ObservableComposable> MeasurementUnitFullCollection { get; private set; }
		public ObservableCollection<ObservableComposable> DigitalInputChannelFullCollection { get; private set; }
		public ObservableCollection<ObservableComposable> DigitalOutputChannelFullCollection { get; private set; }
		/// <summary>
		/// Holds the digital input wrappers followed by the digital output wrappers, which are the
		/// same instances as in the two mirrors above.
		/// </summary>
		public ObservableCollection<ObservableComposable> DigitalChannelFullCollection { get; private set; }
		public ObservableCollection<ObservableComposable> NumericalInputChannelFullCollection { get; private set; }
		public ObservableCollection<ObservableComposable> NumericalOutputChannelFullCollection { get; private set; }
		/// <summary>
		/// Holds the numerical input wrappers followed by the output wrappers, shared with the two
		/// mirrors above.
		/// </summary>
		public ObservableCollection<ObservableComposable> NumericalChannelFullCollection { get; private set; }
		public ObservableCollection<ObservableComposable> SystemStatusChannelFullCollection { get; private set; }

		/// <summary>
		/// The two combined mirrors must stay after their input and output blocks, because they
		/// copy those mirrors instead of reading the equipment; placed earlier they would reflect
		/// the previous sync.
		/// </summary>
		public void SyncFullCollections()
		{
			// Takes a snapshot of the equipment's units, so all three passes work on one fixed
			// list.
			var items = Equipment.MeasurementUnitFullCollection.ToList<Composables.IComposable>();
			// Drops wrappers whose composable no longer appears in the source. ToArray collects
			// the matches first, because removing from an ObservableCollection while enumerating
			// it throws. Example: mirror [A, X] with items [A] leaves [A].
			foreach (var c in MeasurementUnitFullCollection
				.Where(c => !items.Contains(c.Composable))
				.ToArray())
				MeasurementUnitFullCollection.Remove(c);
			for (int i = 0; i < items.Count; i++)
			{
				// Past the end of the mirror there is no containment check, so the item is
				// appended.
				if (i < MeasurementUnitFullCollection.Count)
				{
					if (ReferenceEquals(MeasurementUnitFullCollection[i].Composable, items[i]))
						continue;
					// If the item is already in the mirror at another index, it is left for the
					// move pass instead of being inserted twice.
					if (MeasurementUnitFullCollection.Select(c => c.Composable).Contains(items[i]))
						continue;
				}
				// Example: mirror [A, C] with items [A, B, C]. At i = 1 the mirror holds C and B
				// is absent, so a wrapper for B goes in at index 1, giving [A, B, C].
				MeasurementUnitFullCollection.Insert(i, ObservableComposable.GetOrCreate(items[i]));
			}
			// After the insert pass both lists hold the same items, so every index here is in
			// range. Example: mirror [B, A] with items [A, B]: at i = 0, A is moved to index 0,
			// giving [A, B].
			for (int i = 0; i < items.Count; i++)
			{
				if (ReferenceEquals(MeasurementUnitFullCollection[i].Composable, items[i]) == false)
				{
					// Finds the item's current index by comparing the wrapped composables. Indexes
					// below i already hold their items, so the found index lies past i and the
					// item moves down to i.
					MeasurementUnitFullCollection.Move(MeasurementUnitFullCollection.Select(c => c.Composable).ToList().IndexOf(items[i]), i);
				}
			}

			{
				// Runs the same remove, insert and move passes as for the measurement units, here
				// for the digital input channels.
				var items2 = Equipment.DigitalInputChannelFullCollection.ToList<Composables.IComposable>();
				foreach (var c in DigitalInputChannelFullCollection
					.Where(c => !items2.Contains(c.Composable))
					.ToArray())
					DigitalInputChannelFullCollection.Remove(c);
				for (int i = 0; i < items2.Count; i++)
				{
					if (i < DigitalInputChannelFullCollection.Count)
					{
						if (ReferenceEquals(DigitalInputChannelFullCollection[i].Composable, items2[i]))
							continue;
						if (DigitalInputChannelFullCollection.Select(c => c.Composable).Contains(items2[i]))
							continue;
					}
					DigitalInputChannelFullCollection.Insert(i, ObservableComposable.GetOrCreate(items2[i]));
				}
				for (int i = 0; i < items2.Count; i++)
				{
					if (ReferenceEquals(DigitalInputChannelFullCollection[i].Composable, items2[i]) == false)
					{
						DigitalInputChannelFullCollection.Move(DigitalInputChannelFullCollection.Select(c => c.Composable).ToList().IndexOf(items2[i]), i);
					}
				}
			}
			{
				// Runs the same three passes for the digital output channels.
				var items2 = Equipment.DigitalOutputChannelFullCollection.ToList<Composables.IComposable>();
				foreach (var c in DigitalOutputChannelFullCollection
					.Where(c => !items2.Contains(c.Composable))
					.ToArray())
					DigitalOutputChannelFullCollection.Remove(c);
				for (int i = 0; i < items2.Count; i++)
				{
					if (i < DigitalOutputChannelFullCollection.Count)
					{
						if (ReferenceEquals(DigitalOutputChannelFullCollection[i].Composable, items2[i]))
							continue;
						if (DigitalOutputChannelFullCollection.Select(c => c.Composable).Contains(items2[i]))
							continue;
					}
					DigitalOutputChannelFullCollection.Insert(i, ObservableComposable.GetOrCreate(items2[i]));
				}
				for (int i = 0; i < items2.Count; i++)
				{
					if (ReferenceEquals(DigitalOutputChannelFullCollection[i].Composable, items2[i]) == false)
					{
						DigitalOutputChannelFullCollection.Move(DigitalOutputChannelFullCollection.Select(c => c.Composable).ToList().IndexOf(items2[i]), i);
					}
				}
			}
			{
				// Compares the wrapper objects themselves instead of their composables, and
				// inserts them without GetOrCreate, so this mirror shares its instances with the
				// input and output mirrors. Example: inputs [I1] and outputs [O1, O2] give [I1,
				// O1, O2].
				var items2 = DigitalInputChannelFullCollection.Concat(DigitalOutputChannelFullCollection).ToList();
				foreach (var c in DigitalChannelFullCollection
					.Where(c => !items2.Contains(c))
					.ToArray())
					DigitalChannelFullCollection.Remove(c);
				for (int i = 0; i < items2.Count; i++)
				{
					// Merges the two checks of the other blocks into one: insert when past the
					// end, or when the slot holds something else and the item is nowhere in the
					// mirror.
					if (i >= DigitalChannelFullCollection.Count || (!ReferenceEquals(DigitalChannelFullCollection[i], items2[i]) && !DigitalChannelFullCollection.Contains(items2[i])))
						DigitalChannelFullCollection.Insert(i, items2[i]);
				}
				for (int i = 0; i < items2.Count; i++)
				{
					if (ReferenceEquals(DigitalChannelFullCollection[i], items2[i]) == false)
					{
						DigitalChannelFullCollection.Move(DigitalChannelFullCollection.IndexOf(items2[i]), i);
					}
				}
			}
			{
				// Runs the same three passes for the numerical input channels.
				var items2 = Equipment.NumericalInputChannelFullCollection.ToList<Composables.IComposable>();
				foreach (var c in NumericalInputChannelFullCollection
					.Where(c => !items2.Contains(c.Composable))
					.ToArray())
					NumericalInputChannelFullCollection.Remove(c);
				for (int i = 0; i < items2.Count; i++)
				{
					if (i < NumericalInputChannelFullCollection.Count)
					{
						if (ReferenceEquals(NumericalInputChannelFullCollection[i].Composable, items2[i]))
							continue;
						if (NumericalInputChannelFullCollection.Select(c => c.Composable).Contains(items2[i]))
							continue;
					}
					NumericalInputChannelFullCollection.Insert(i, ObservableComposable.GetOrCreate(items2[i]));
				}
				for (int i = 0; i < items2.Count; i++)
				{
					if (ReferenceEquals(NumericalInputChannelFullCollection[i].Composable, items2[i]) == false)
					{
						NumericalInputChannelFullCollection.Move(NumericalInputChannelFullCollection.Select(c => c.Composable).ToList().IndexOf(items2[i]), i);
					}
				}
			}
			{
				// Runs the same three passes for the numerical output channels.
				var items2 = Equipment.NumericalOutputChannelFullCollection.ToList<Composables.IComposable>();
				foreach (var c in NumericalOutputChannelFullCollection
					.Where(c => !items2.Contains(c.Composable))
					.ToArray())
					NumericalOutputChannelFullCollection.Remove(c);
				for (int i = 0; i < items2.Count; i++)
				{
					if (i < NumericalOutputChannelFullCollection.Count)
					{
						if (ReferenceEquals(NumericalOutputChannelFullCollection[i].Composable, items2[i]))
							continue;
						if (NumericalOutputChannelFullCollection.Select(c => c.Composable).Contains(items2[i]))
							continue;
					}
					NumericalOutputChannelFullCollection.Insert(i, ObservableComposable.GetOrCreate(items2[i]));
				}
				for (int i = 0; i < items2.Count; i++)
				{
					if (ReferenceEquals(NumericalOutputChannelFullCollection[i].Composable, items2[i]) == false)
					{
						NumericalOutputChannelFullCollection.Move(NumericalOutputChannelFullCollection.Select(c => c.Composable).ToList().IndexOf(items2[i]), i);
					}
				}
			}
			{
				// Built like the digital combination, from the numerical input and output mirrors
				// synced just above.
				var items2 = NumericalInputChannelFullCollection.Concat(NumericalOutputChannelFullCollection).ToList();
				foreach (var c in NumericalChannelFullCollection
					.Where(c => !items2.Contains(c))
					.ToArray())
					NumericalChannelFullCollection.Remove(c);
				for (int i = 0; i < items2.Count; i++)
				{
					if (i >= NumericalChannelFullCollection.Count || (!ReferenceEquals(NumericalChannelFullCollection[i], items2[i]) && !NumericalChannelFullCollection.Contains(items2[i])))
						NumericalChannelFullCollection.Insert(i, items2[i]);
				}
				for (int i = 0; i < items2.Count; i++)
				{
					if (ReferenceEquals(NumericalChannelFullCollection[i], items2[i]) == false)
					{
						NumericalChannelFullCollection.Move(NumericalChannelFullCollection.IndexOf(items2[i]), i);
					}
				}
			}
			{
				// Runs the same three passes for the system status channels.
				var items2 = Equipment.SystemStatusChannelFullCollection.ToList<Composables.IComposable>();
				foreach (var c in SystemStatusChannelFullCollection
					.Where(c => !items2.Contains(c.Composable))
					.ToArray())
					SystemStatusChannelFullCollection.Remove(c);
				for (int i = 0; i < items2.Count; i++)
				{
					if (i < SystemStatusChannelFullCollection.Count)
					{
						if (ReferenceEquals(SystemStatusChannelFullCollection[i].Composable, items2[i]))
							continue;
						if (SystemStatusChannelFullCollection.Select(c => c.Composable).Contains(items2[i]))
							continue;
					}
					SystemStatusChannelFullCollection.Insert(i, ObservableComposable.GetOrCreate(items2[i]));
				}
				for (int i = 0; i < items2.Count; i++)
				{
					if (ReferenceEquals(SystemStatusChannelFullCollection[i].Composable, items2[i]) == false)
					{
						SystemStatusChannelFullCollection.Move(SystemStatusChannelFullCollection.Select(c => c.Composable).ToList().IndexOf(items2[i]), i);
					}
				}
			}
		}

		/// <summary>
		/// Always de-initializes first, so calling Init on an initialized equipment restarts it.
		/// </summary>
		public bool Init()
		{
			// Captured before DeInit runs. The finally block compares against this value, so its
			// notification reflects the change across the whole call, while DeInit may raise its
			// own notification in between.
			var isInitialized = IsInitialized;
			DeInit();
			try
			{
				var sw = new Stopwatch();
				sw.Start();
				return Equipment.Init();
			}
			catch (Exception)
			{
				// On failure the equipment is de-initialized directly, without the wrapper's
				// notification, and the exception is rethrown. The finally block still notifies if
				// the state differs from the state on entry.
				Equipment.DeInit();
				throw;
			}
			finally
			{
				if (isInitialized != IsInitialized)
					NotifyPropertyChanged(nameof(IsInitialized));
			}
		}
		/// <summary>
		/// Returns the equipment's own result. The IsInitialized notification is raised only when
		/// the state changed, and the finally block also runs when Equipment.DeInit throws.
		/// </summary>
		public bool DeInit()
		{
			var isInitialized = IsInitialized;
			try
			{
				return Equipment.DeInit();
			}
			finally
			{
				if (isInitialized != IsInitialized)
					NotifyPropertyChanged(nameof(IsInitialized));
			}
		}
		/// <summary>
		/// Best-effort shutdown: calls DeInit, one at a time, on every composable of the equipment
		/// that implements IInitializable and reports itself initialized.
		/// </summary>
		public void ForceDeInit()
		{
			try
			{
				foreach (var c in Equipment.AllComposables().OfType<IInitializable>().Where(c => c.IsInitialized))
				{
					// Each failure is ignored, so one failing component does not stop the rest
					// from being shut down.
					try { c.DeInit(); }
					catch (Exception) { }
				}
			}
			catch (Exception) { }
			// Raised even when nothing changed, so bindings re-read the state after any ignored
			// errors.
			NotifyPropertyChanged(nameof(IsInitialized));
		}

		/// <summary>
		/// Wraps the equipment's positioning channel again on each access; the null-conditional
		/// yields null when GetOrCreate returns null.
		/// </summary>
		public ObservablePositioningChannel PositioningChannel => ObservableComposable.GetOrCreate(Equipment.PositioningChannel)?.AsPositioningChannel;

		/// <summary>
		/// Only code in this assembly can construct it, and all eight mirrors start empty.
		/// </summary>
		internal ObservableEquipment(ObservableComposable composable)
		{
			Composable = composable;
			MeasurementUnitFullCollection = new ObservableCollection<ObservableComposable>();
			DigitalInputChannelFullCollection = new ObservableCollection<ObservableComposable>();
			DigitalOutputChannelFullCollection = new ObservableCollection<ObservableComposable>();
			DigitalChannelFullCollection = new ObservableCollection<ObservableComposable>();
			NumericalInputChannelFullCollection = new ObservableCollection<ObservableComposable>();
			NumericalOutputChannelFullCollection = new ObservableCollection<ObservableComposable>();
			NumericalChannelFullCollection = new ObservableCollection<ObservableComposable>();
			SystemStatusChannelFullCollection = new ObservableCollection<ObservableComposable>();
		}
	}
}
