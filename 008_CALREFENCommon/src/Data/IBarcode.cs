/*
 * Read-only barcode fields; ProductionDate is nullable, so it may be absent.
 */
using System;

namespace CALREFEN.Common.Data
{
  public interface IBarcode
  {
    string SapNumber { get; }
    int Version { get; }
    string SerialNumber { get; }
    DateTime? ProductionDate { get; }
  }
}
