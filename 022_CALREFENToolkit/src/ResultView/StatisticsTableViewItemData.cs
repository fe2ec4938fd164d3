/*
 * Serializable data containers carry computed results and metadata to result view items:
 * statistics tables, status bars, status channels, string results, trends and a time range
 * selector with its runs, units and search popup. Most of them take their values through a
 * constructor and store the given references, lists included, as they are. The time range selector
 * types are filled through setters instead. Only the search popup entry defines value equality,
 * equality operators and cloning.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.ResultView {
	[DataContract]
	public class StatisticsTableViewItemData {
		[DataMember]
		public List<System.Guid> ResultIds { get; set; }
		[DataMember]
		public List<ClusterData> Statistics { get; set; }

		/// <summary>
		/// Both lists are stored as given, so later changes by the caller show through.
		/// </summary>
		public StatisticsTableViewItemData(List<System.Guid> resultIds, List<ClusterData> statistics) {
			ResultIds = resultIds;
			Statistics = statistics;
		}
	}

	[DataContract]
	public class StatusBarViewItemData {
		[DataMember]
		public string Summary { get; set; }

		public StatusBarViewItemData(string summary) {
			Summary = summary;
		}
	}

	[DataContract]
	public class StatusViewItemData {
		[DataMember]
		public Toolkit.Product.StatusChannel Channel { get; set; }
		[DataMember]
		public System.DateTime TimeStamp { get; set; }
		[DataMember]
		public string Status { get; set; }

		/// <summary>
		/// This unpacks a StatusChannelData into channel, timestamp and text, and then chains to
		/// the field-wise constructor.
		/// </summary>
		public StatusViewItemData(StatusChannelData channelData) : this(channelData.StatusChannel, channelData.TimeStamp, channelData.Text) { }

		public StatusViewItemData(Toolkit.Product.StatusChannel channel, System.DateTime timeStamp, string status) {
			Channel = channel;
			TimeStamp = timeStamp;
			Status = status;
		}
	}

	[DataContract]
	public class StringViewItemData {
		[DataMember]
		public Math.Calculation.IStringResult Result { get; set; }

		public StringViewItemData(Math.Calculation.IStringResult result) {
			Result = result;
		}
	}

	[DataContract]
	public class TimeRangeSelectorViewItemData {
		[DataMember]
		public System.DateTime IntervalStartTime { get; set; }
		[DataMember]
		public System.DateTime IntervalEndTime { get; set; }
		[DataMember]
		public List<TimeRangeSelectorViewItemRunData> Runs { get; set; }
		[DataMember]
		public List<TimeRangeSelectorViewItemUnitData> Units { get; set; }
		/// <summary>
		/// These flags tell whether units exist outside the interval described by IntervalStartTime
		/// and IntervalEndTime.
		/// </summary>
		[DataMember]
		public bool HasUnitsBefore { get; set; }
		[DataMember]
		public bool HasUnitsAfter { get; set; }
	}

	[DataContract]
	public class TimeRangeSelectorViewItemUnitData {
		[DataMember]
		public System.Guid RunId { get; set; }
		[DataMember]
		public string LoadId { get; set; }
		[DataMember]
		public System.DateTime CreateTime { get; set; }
		[DataMember]
		public System.DateTime EndTime { get; set; }
		[DataMember]
		public Common.Constants.ToleranceLevel Tolerance { get; set; }
	}

	[DataContract]
	public class TimeRangeSelectorViewItemRunData {
		[DataMember]
		public System.Guid RunId { get; set; }
		[DataMember]
		public string ProductName { get; set; }
		[DataMember]
		public System.DateTime StartTime { get; set; }
		[DataMember]
		public System.DateTime EndTime { get; set; }
		/// <summary>
		/// A per-run flag that tells whether a run is even.
		/// </summary>
		[DataMember]
		public bool IsEvenRun { get; set; }
	}

	[DataContract]
	public class TimeRangeSelectorViewItemSearchPopupData {
		[DataMember]
		public List<TimeRangeSelectorViewItemSearchPopupEntryData> Entries { get; set; }

		public TimeRangeSelectorViewItemSearchPopupData(List<TimeRangeSelectorViewItemSearchPopupEntryData> entries) {
			Entries = entries;
		}
	}

	[DataContract]
	public class TimeRangeSelectorViewItemSearchPopupEntryData : System.IEquatable<TimeRangeSelectorViewItemSearchPopupEntryData>, Common.ICloneable<TimeRangeSelectorViewItemSearchPopupEntryData>, System.ICloneable {
		[DataMember]
		public System.DateTime CreateTime { get; set; }
		[DataMember]
		public System.DateTime EndTime { get; set; }
		[DataMember]
		public string ProductName { get; set; }
		[DataMember]
		public string UnitId { get; set; }
		[DataMember]
		public System.Guid RunId { get; set; }

		public TimeRangeSelectorViewItemSearchPopupEntryData(System.DateTime createTime, System.DateTime endTime, string productName, string unitId, System.Guid runId) {
			CreateTime = createTime;
			EndTime = endTime;
			ProductName = productName;
			UnitId = unitId;
			RunId = runId;
		}
		/// <summary>
		/// The private parameterless constructor leaves every field at its default.
		/// </summary>
		TimeRangeSelectorViewItemSearchPopupEntryData() {
		}

		public bool Equals(TimeRangeSelectorViewItemSearchPopupEntryData other) {
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// DateTime equality compares ticks only, so equal instants with different Kind values
			// still match. The boxed Guid comparison through Equals is by value.
			return CreateTime.Equals(other.CreateTime) && EndTime.Equals(other.EndTime) && string.Equals(ProductName, other.ProductName) && string.Equals(UnitId, other.UnitId) && Equals(RunId, other.RunId);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((TimeRangeSelectorViewItemSearchPopupEntryData)obj);
		}

		public override int GetHashCode() {
			// ReSharper disable NonReadonlyMemberInGetHashCode
			return (((((CreateTime.GetHashCode() * 397) ^ EndTime.GetHashCode()) * 397) ^ (ProductName != null ? ProductName.GetHashCode() : 0)) * 397 ^ (UnitId != null ? UnitId.GetHashCode() : 0)) * 397 ^ RunId.GetHashCode();
			// ReSharper restore NonReadonlyMemberInGetHashCode
		}

		/// <summary>
		/// The static object.Equals used here returns true for two nulls and false for exactly one
		/// null; otherwise it calls the overridden Equals.
		/// </summary>
		public static bool operator ==(TimeRangeSelectorViewItemSearchPopupEntryData left, TimeRangeSelectorViewItemSearchPopupEntryData right) {
			return Equals(left, right);
		}

		public static bool operator !=(TimeRangeSelectorViewItemSearchPopupEntryData left, TimeRangeSelectorViewItemSearchPopupEntryData right) {
			return !Equals(left, right);
		}

		/// <summary>
		/// Every field is a value type or a string, so this field-wise copy is a full copy.
		/// </summary>
		public TimeRangeSelectorViewItemSearchPopupEntryData Clone() {
			return new TimeRangeSelectorViewItemSearchPopupEntryData(CreateTime, EndTime, ProductName, UnitId, RunId);
		}

		object System.ICloneable.Clone() {
			return Clone();
		}
	}

	[DataContract]
	public class TrendViewItemData {
		[DataMember]
		public Math.Calculation.ITrendResult Result { get; set; }
		[DataMember]
		public bool IsComplete { get; set; }
		[DataMember]
		public Math.Calculation.ResultDescription Info { get; set; }
		[DataMember]
		public Math.DateTimeRange? ForcedTimeRange { get; set; }

		/// <summary>
		/// When forcedTimeRange is omitted it stays null, which means no forced time range is
		/// supplied.
		/// </summary>
		public TrendViewItemData(Math.Calculation.ResultDescription info, Math.Calculation.ITrendResult result, bool isComplete, Math.DateTimeRange? forcedTimeRange = null) {
			Info = info;
			Result = result;
			IsComplete = isComplete;
			ForcedTimeRange = forcedTimeRange;
		}
	}
}
