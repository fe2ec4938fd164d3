/*
 * Adapts the application controller and the input-request service to the control-provider
 * interface used by GUI controls. Queries and start, stop and product requests look up a process
 * controller by name in the application controller's collection and delegate to it. Product change
 * requests are published as a topic on the event manager rather than applied directly. Events from
 * the event manager and the input manager are re-raised through this class's own events with the
 * original sender and arguments, so GUI code subscribes here only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Composables.Data;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Creates the interface between the GUI controls and the <see cref="IApplicationController"/>.
    /// </summary>
    public class ControlProvider : Control.IControlProvider
    {
        #region Fields
        /// <summary>
        /// Cached reference to <see cref="ApplicationController"/> which provides the <see cref="Control.IControlProvider"/> interface.
        /// </summary>
        protected readonly IApplicationController ApplicationController;

        /// <summary>
        /// Cached reference to <see cref="Control.IInputRequestProvider" /> implementation.
        /// </summary>
        protected readonly Control.IInputRequestProvider InputManager;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlProvider"/> class.
        /// </summary>
        /// <param name="applicationController"></param>
        public ControlProvider(IApplicationController applicationController)
        {
            // The controller is dereferenced right after being stored, so a null argument fails
            // here. The four subscriptions below are what make the forwarding events further down
            // fire.
            ApplicationController = applicationController;
            ApplicationController.EventManager.ProcessControllerStartStop += OnIsRunningChanged;
            ApplicationController.EventManager.ProcessControllerStateChanged += OnStateChanged;
            ApplicationController.EventManager.ProductChanged += OnProductChanged;
            ApplicationController.EventManager.ProductViewChanged += OnProductViewChanged;

            // The input manager comes from the service locator, not the constructor, so an
            // implementation must be registered before this object is built, because its
            // RequestsChanged event is attached immediately.
            InputManager = Common.ServiceLocator.Get<Control.IInputRequestProvider>();
            InputManager.RequestsChanged += OnRequestsChanged;
        }
        #endregion Constructor

        #region Implementation of IMeasurementSystemControlProvider

        /// <see cref="Control.IMeasurementSystemControlProvider.Name"/>
        public string Name
        {
            get { return ApplicationController.Name; }
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.DisplayName"/>
        public string DisplayName
        {
            get { return ApplicationController.DisplayName; }
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.Names"/>
        public string[] Names
        {
            get 
            { 
                // Only initialized process controllers are listed, but the name-based lookups
                // below search all controllers, initialized or not.
                return ApplicationController.ProcessControllers
                    .Where(pc => pc.IsInitialized)
                    .Select(x => x.Name)
                    .ToArray();
            }
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.GetDisplayName"/>
        public string GetDisplayName(string measurementSystemName)
        {
            // SingleOrDefault throws InvalidOperationException if two controllers share the name.
            // An unknown name yields an empty string here, while GetState returns null for the
            // same case.
            var pc = ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == measurementSystemName);

            if (pc != null)
            {
                return pc.DisplayName;
            }

            return string.Empty;
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.RequestStart"/>
        public virtual void RequestStart(string processControllerName)
        {
            // An unknown name is ignored silently, so callers get no signal that nothing was
            // started.
            var pc = ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == processControllerName);
            if (pc != null)
            {
                pc.Start();
            }
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.RequestStop"/>
        public virtual void RequestStop(string name)
        {
            var pc = ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == name);
            if (pc != null)
            {
                pc.Stop();
            }
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.GetIsRunning()"/>
        public bool GetIsRunning()
        {
            // True as soon as one controller runs; an empty controller collection gives false.
            return ApplicationController.ProcessControllers.Any(x => x.IsRunning);
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.GetIsRunning(string)"/>
        public bool GetIsRunning(string name)
        {
            var pc = ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == name);
            // An unknown name counts as not running instead of raising an error.
            return pc != null && pc.IsRunning;
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.GetState"/>
        public string GetState(string processControllerName)
        {
            var pc = ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == processControllerName);
            // Null means no controller has that name, not an empty state.
            return pc == null ? null : pc.State;
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.IsRunningChanged"/>
        public event ProcessControllerStartStopEventHandler IsRunningChanged;

        /// <summary>
        /// StateChanged Event
        /// </summary>
        public event ProcessControllerStateChangedEventHandler StateChanged;

        /// <summary>
        /// Product Changed event
        /// </summary>
        public event ProductChangedEventHandler ProductChanged;

        /// <see cref="Control.IMeasurementSystemControlProvider.GetProductInfo"/>
        public virtual IProductDescription GetProductInfo(string processControllerName)
        {
            // Unlike the other lookups this uses the collection's name indexer; the
            // null-conditional only covers a null entry, and what the indexer does with an unknown
            // name depends on that collection.
            var desc = ApplicationController.ProcessControllers[processControllerName]?.ProductDescription;
            return desc;
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.GetAvailableProducts"/>
        public virtual IProductDescription[] GetAvailableProducts(string measurementSystemName)
        {
            // Filters every configured product description by its measurement system; no match
            // gives an empty array, not null.
            return ApplicationController.ConfigurationProvider.GetDescriptions().Where(x => x.MeasurementSystem == measurementSystemName).ToArray();
        }

        /// <see cref="Control.IMeasurementSystemControlProvider.RequestProductChange"/>
        public virtual void RequestProductChange(string name, IProductDescription productInfo)
        {
            // A null product still publishes the request, carrying a null definition, so topic
            // subscribers must handle a request without a product.
            if (productInfo == null)
            {
                ApplicationController.EventManager.Fire("topic://ApplicationController/ProductChangeRequest",
                    this, new ProductChangeEventArgs(name, null));
                return;
            }

            // The description is resolved to the full product definition before publishing; both
            // branches use the same topic string, which subscribers must match exactly.
            var productDefinition = ApplicationController.ConfigurationProvider.GetDefinition(productInfo);
            ApplicationController.EventManager.Fire(
                "topic://ApplicationController/ProductChangeRequest", this, new ProductChangeEventArgs(name, productDefinition));
        }

        /// <summary>
        /// Determines whether [can execute sample measurement].
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <returns><c>true</c> if the specified process controller name [can execute sample measurement]; otherwise, <c>false</c>.</returns>
        public bool CanExecuteSampleMeasurement(string processControllerName, string measurementUnitName)
        {
            var processController = ApplicationController.ProcessControllers.FirstOrDefault(x => x.Name == processControllerName);
            // Allowed only when the controller exists, has no product loaded (ProductDescription
            // is null) and reports it can read the given unit. FirstOrDefault means duplicate
            // names do not throw here, unlike the Single lookups above.
            return (processController != null && processController.ProductDescription == null &&
                    processController.CanExecuteReading(new[] { measurementUnitName }));
        }

        /// <summary>
        /// Executes the sample measurement.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <returns>List of double results from measurement.</returns>
        public List<IResult> ExecuteSampleMeasurement(string processControllerName, string measurementUnitName)
        {
            // This guard also ensures the First call below finds a controller, so it cannot throw
            // for a missing name.
            if (!CanExecuteSampleMeasurement(processControllerName, measurementUnitName))
            {
                throw new InvalidOperationException("!CanExecuteSampleMeasurement");
            }

            var processController = ApplicationController.ProcessControllers.First(x => x.Name == processControllerName);

            var scan = processController
                .ExecuteReading(new[] { measurementUnitName });

            // scan.Count is the number of groups in the reading, not the flattened item count, so
            // it is only an initial capacity.
            var scanResults = new List<IResult>(scan.Count);

            // Every group is flattened into one list; items that are neither spectral nor
            // numerical channel data produce no result.
            foreach (var data in scan.SelectMany(x => x))
            {
                if (data is SpectralChannelData)
                {
                    var channelData = (SpectralChannelData)data;
                    // Exactly one output definition must match the unit and source type, because
                    // Single throws on zero or several matches.
                    var resultDefinition = processController
                        .GetOutputResultDefinitionsForSpectralChannelType(measurementUnitName, channelData.Data.ExtendedInfo.SourceType)
                        .Single();
                    scanResults.Add(new SpectrumResult(channelData.Data, resultDefinition.Output));
                }
                else if (data is NumericalChannelData)
                {
                    var channelData = (NumericalChannelData)data;
                    // The same rule holds for numerical data: one definition per unit and
                    // numerical measurement type, or Single throws.
                    var resultDefinition = processController
                        .GetOutputResultDefinitionsForNumericalChannelType(measurementUnitName, channelData.NumericalMeasurementType)
                        .Single();

                    scanResults.Add(new DoubleResult(channelData.Data, resultDefinition.Output));
                }
            }

            // The list follows the flattened reading order, one result per recognized channel
            // item.
            return scanResults;
        }
        #endregion Implementation of IMeasurementSystemControlProvider

        #region IInputRequestProvider
        
            /// <summary>
            /// Gets all input requests from all specified IInputRequestProvider.
            /// </summary>
        public Common.InputRequestCollection GetRequests()
        {
            // Pure pass-through to the located input manager, as are the overload and Respond
            // below.
            return InputManager.GetRequests();
        }

        /// <summary>
        /// Gets all input requests from all specified IInputRequestProvider.
        /// </summary>
        public Common.InputRequestCollection GetRequests(string group)
        {
            return InputManager.GetRequests(group);
        }

        /// <summary>
        /// Sets the specified response.
        /// </summary>
        public void Respond(Common.IInputResponse response)
        {
            InputManager.Respond(response);
        }

        /// <summary>
        /// Reports that the input request has changed for at least one provider in the list.
        /// </summary>
        public event EventHandler RequestsChanged;
        #endregion IInputRequestProvider

        #region Implementation of Control.IProductViewProvider
        /// <see cref="CALREFEN.Toolkit.Control.IProductViewProvider.SelectedViewNameToShow"/>
        public string SelectedViewNameToShow { get; set; }

        /// <see cref="CALREFEN.Toolkit.Control.IProductViewProvider.GetSelectedViewNameToShow"/>
        public string GetSelectedViewNameToShow()
        {
            // Returns whatever was last assigned to the property, null until a caller sets it.
            return SelectedViewNameToShow;
        }
        #endregion Implementation of Control.IProductViewProvider

        #region Implementation of Control.IProductViewProvider
        /// <summary>
        /// Will execute when a new live view should be displayed.
        /// </summary>
        public event ProductViewChangeEventHandler ProductViewChanged;

        /// <summary>
        /// Will execute when a new live view should be displayed.
        /// </summary>
        private void OnProductViewChanged(object sender, ProductViewChangedArgs args)
        {
            // Re-raised with the original sender and arguments; the null-conditional makes it a
            // no-op when nobody is subscribed.
            ProductViewChanged?.Invoke(sender, args);
        }
        #endregion Implementation of Control.IProductViewProvider

        #region Event Callbacks

        /// <summary>
        /// These handlers pass the event manager's sender through unchanged, so subscribers see the
        /// original source rather than this provider.
        /// </summary>
        private void OnProductChanged(object sender, ProductChangeEventArgs args)
        {
            ProductChanged?.Invoke(sender, args);
        }

        private void OnStateChanged(object sender, ProcessControllerStateChangedEventArgs args)
        {
            StateChanged?.Invoke(sender, args);
        }

        private void OnIsRunningChanged(object sender, ProcessControllerStartStopEventArgs args)
        {
            IsRunningChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// Forwards the requests changed notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnRequestsChanged(object sender, EventArgs args)
        {
            // The sender is whatever the input manager passed, not this provider.
            RequestsChanged?.Invoke(sender, args);
        }
        #endregion
    }
}
