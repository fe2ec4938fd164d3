namespace Tool.TestCenter.Core;

/// <summary>
/// The operating context of the station: field service, delivery testing or production.
/// </summary>
public enum TestCenterApplicationMode
{
    FieldService,
    DeliveryTest,
    Production,
}
