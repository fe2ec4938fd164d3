/*
 * Cancellable spectrum fetch for several results at one measurement point, with additional points,
 * associated results and a count of previous spectra.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Math;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface ISpectrumViewItemDataSource : ICancellableDataSource
    {
        SpectrumViewItemData GetSpectrumViewItemData(Guid requestId, List<Guid> resultIds, GlobalMeasurementPointId point, int previousN, List<Guid> associatedResultIds, List<GlobalMeasurementPointId> additionalPoints);
    }
}
