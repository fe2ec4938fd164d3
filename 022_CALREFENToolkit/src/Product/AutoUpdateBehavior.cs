/*
 * A serializable auto-update setting holds a mode and an interval in milliseconds. It compares by
 * value and clones field by field.
 */
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product {
	[DataContract]
	public class AutoUpdateBehavior : ICloneable<AutoUpdateBehavior> {
		[DataMember]
		public AutoUpdateBehaviorMode Mode { get; set; }
		[DataMember]
		public long IntervalMs { get; set; }

		/// <summary>
		/// By default auto-update is off, with a 60000 ms interval, which is one minute.
		/// </summary>
		public AutoUpdateBehavior() {
			Mode = AutoUpdateBehaviorMode.Off;
			IntervalMs = 60000;
		}

		public AutoUpdateBehavior(AutoUpdateBehaviorMode mode, long intervalMs) {
			Mode = mode;
			IntervalMs = intervalMs;
		}

		protected bool Equals(AutoUpdateBehavior other) {
			return Mode == other.Mode && IntervalMs == other.IntervalMs;
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((AutoUpdateBehavior)obj);
		}

		public override int GetHashCode() {
			// ReSharper disable NonReadonlyMemberInGetHashCode
			return (((int)Mode * 397) ^ IntervalMs.GetHashCode());
			// ReSharper restore NonReadonlyMemberInGetHashCode
		}

		public AutoUpdateBehavior Clone() {
			return new AutoUpdateBehavior(Mode, IntervalMs);
		}

		object System.ICloneable.Clone() {
			return Clone();
		}
	}
}
