/*
 * Declares reading, filtered querying, setting and applying of measurement parameters held in a
 * PropertyCollection.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Common
{
    public interface IParameterizable
    {
        PropertyCollection MeasurementParameter { get; }

        void ApplyParameter();

        PropertyCollection GetParameter(ParameterFilter parameterFilter, ParameterAccessTypeFilter parameterAccessTypeFilter);
        void SetParameter(PropertyCollection parameter);
    }
}
