/*
 * Takes the requestId Guid that derived data sources' request methods also receive.
 */
using System;
using System.ServiceModel;

namespace CALREFEN.Toolkit.ResultView
{
	public interface ICancellableDataSource
	{
		void CancelRequest(Guid requestId);
	}
}
