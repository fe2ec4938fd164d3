/*
 * Cancellable fetch of meta info for several results at one run, unit and point index.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Toolkit.ResultView
{
	public interface IMetaInfoViewItemDataSource : ICancellableDataSource
	{
		MetaInfoViewItemData GetMetaInfoViewItemData(Guid requestId, List<Guid> resultIds, Guid runId, string unitId, DateTime unitCreateTime, int pointIndex);
    }
}
