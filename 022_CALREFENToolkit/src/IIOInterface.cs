using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// A start can be requested through DoStart before the interface is ready. IsStarted reports
    /// whether the IO actually runs. EventManager stays null until Configure has been called.
    /// </summary>
    public interface IIOInterface : IComposable, IUnique, IInitializable
    {
        /// <summary>
        /// Gets whether the interface is ready for start.
        /// Otherwise, see property 'DoStart'.
        /// </summary>
        bool IsReady { get; }


        /// <summary>
        /// Gets whether the interface's IO is started.
        /// </summary>
        bool IsStarted { get; }


        /// <summary>
        /// Gets whether the user like to have this connection started.
        /// A value of 'true' only means the attempt to start. When still
        /// not ready, see property 'IsReady', the connection may wait until 
        /// connecting could be done.
        /// </summary>
        bool DoStart { get; }


        /// <summary>
        /// Gets a reference to the application controller's event manager. 
        /// This is null before 'Configure' has been called.
        /// </summary>
        IEventManager EventManager { get; }


        /// <summary>
        /// Starts this IO Interface.
        /// </summary>
        void Start();


        /// <summary>
        /// Stops this IO Interface.
        /// </summary>
        void Stop();


        /// <summary>
        /// Will write the data, if any.
        /// </summary>
        /// <param name="data"> The data. </param>
        void WriteData(object data);
    }
}
