/*
 * Describes a product through an ID, naming, measurement system and software version, all
 * read-only, and is cloneable. Compatibility and encryption each pair a flag with detail. Only
 * CanRequest and CannotRequestMessage can be set.
 */
using System;

namespace CALREFEN.Toolkit.Product
{
    public interface IProductDescription : ICloneable
    {
        Guid ProductID { get; }
        string Name { get; }
        string Category { get; }
        string IconName { get; }
        string Description { get; }
        string MeasurementSystem { get; }
        string SoftwareVersion { get; }
        bool IsCompatible { get; }
        string IncompatibilityMessage { get; }
        bool IsEncrypted { get; }
        ProductEncryptionMetaData EncryptionInfo { get; }
        bool CanRequest { get; set; }
        string CannotRequestMessage { get; set; }
    }
}
