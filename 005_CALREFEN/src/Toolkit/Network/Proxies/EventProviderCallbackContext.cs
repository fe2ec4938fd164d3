/*
 * Receives events pushed by a WCF service through a duplex callback and raises each one locally as
 * RemoteEventReceived, carrying the topic and the original arguments.
 */
using System;
using System.ServiceModel;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Network.Proxies
{
  /// <summary>
  /// Callbacks are not marshalled to the caller's synchronization context and may run concurrently,
  /// so subscribers can be invoked on several threads at once.
  /// </summary>
  [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class EventProviderCallbackContext : IEventProviderCallback
  {
    public void InvokeEvent(string eventTopic, EventArgs args)
    {
      RemoteEventReceived?.Invoke(this, new RemoteEventArgs(eventTopic, args));
    }

    #region public events

    public event EventHandler<RemoteEventArgs> RemoteEventReceived;
    
    #endregion public events
  }

  
  public class RemoteEventArgs:EventArgs
  {
    #region public properties

    public string EventTopic { get; private set; }
  
    public EventArgs EventArgument { get; private set;}

    #endregion public properties

    #region ctor

    public RemoteEventArgs(string eventTopic, EventArgs args)
    {
       EventTopic = eventTopic;
       EventArgument = args;
    }

    #endregion ctor
  }
}
