/*
 * Severity of a ServiceMessage; the application base has a send helper for each kind.
 */
namespace EvraFen.Services
{
  public enum ServiceMessageType
  {
    Information,
    Warning,
    Error
  }
}
