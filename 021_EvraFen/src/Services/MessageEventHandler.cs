/*
 * Signature of a callback that receives one ServiceMessage, the message type the application base
 * logs.
 */
namespace EvraFen.Services
{
  public delegate void MessageEventHandler(ServiceMessage message);
}
