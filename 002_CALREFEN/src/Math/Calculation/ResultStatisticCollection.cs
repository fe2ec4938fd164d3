/*
 * An observable list of result statistics, tagged with the source ID and name given to the
 * constructor. Both tags have private setters and are assigned only in the constructor, so they
 * stay fixed afterwards.
 */
using System;
using System.Collections.ObjectModel;
using CALREFEN.Common;

namespace CALREFEN.Math.Calculation
{
	[Obsolete("dev01: Wird offensichtlich nicht verwendet?")]
	public class ResultStatisticCollection: ObservableCollection<IResultStatistic>, INamedSource
	{
		public ResultStatisticCollection(Guid sourceID, string sourceName)
		{
			SourceID = sourceID;
			SourceName = sourceName;
		}

		public Guid SourceID { get; private set; }
		public string SourceName { get; private set; }
	}
}
