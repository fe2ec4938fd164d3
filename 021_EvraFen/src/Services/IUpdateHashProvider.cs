/*
 * Exposes a single read-only update hash string; IVeltevikFile extends this interface.
 */
namespace EvraFen.Services
{
  public interface IUpdateHashProvider
  {
    string UpdateHash { get; }
  }
}
