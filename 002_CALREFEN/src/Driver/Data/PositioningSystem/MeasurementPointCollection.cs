/*
 * Serializable observable list of measurement points that raises change notifications when it is
 * edited.
 */
using System;
using System.Collections.ObjectModel;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    [Serializable]
    public class MeasurementPointCollection : ObservableCollection<MeasurementPoint>
    {
        public MeasurementPointCollection()
        {

        }
    }
}
