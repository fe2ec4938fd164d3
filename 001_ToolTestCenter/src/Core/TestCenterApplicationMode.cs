namespace Tool.TestCenter.Core;

/// <summary>
/// The operating context of the station: field service, delivery testing, production or retail calibration.
/// </summary>
public enum TestCenterApplicationMode
{
    FieldService,
    DeliveryTest,
    Production,
    RetailCalibration,
}
