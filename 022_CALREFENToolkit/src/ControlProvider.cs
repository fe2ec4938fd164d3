/*
 * Exposes the application controller's process controllers to callers by name. Each call finds a
 * controller by its Name, then starts, stops or queries it, runs a sample measurement or
 * calibration, or requests a product change. Product descriptions go through
 * UpdateCanRequestProduct, which marks each one requestable or not from its encryption expiry and
 * the device serials of the controllers' spectral measurement units. The constructor subscribes to
 * the event manager and to the located input request provider, and each private handler re-raises
 * the matching public event unchanged. Input request calls are passed straight through to that
 * provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Data;
using CALREFEN.Driver;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit
{
    public class ControlProvider : IControlProvider, IMeasurementSystemControlProvider, IInputRequestProvider
    {
        protected readonly IApplicationController ApplicationController;
        /// <summary>
        /// Obtained from the ServiceLocator rather than from the application controller; the
        /// IInputRequestProvider members of this class only delegate to it.
        /// </summary>
        protected readonly IInputRequestProvider InputManager;

        public ControlProvider(IApplicationController applicationController)
        {
            this.ApplicationController = applicationController;

            // These subscriptions are made once per instance, so the public events below start
            // firing only after construction, with the sender and arguments that the event manager
            // passed.
            ApplicationController.EventManager.ProcessControllerStartStop += OnIsRunningChanged;
            ApplicationController.EventManager.ProcessControllerStateChanged += OnStateChanged;
            ApplicationController.EventManager.ProductChanged += OnProductChanged;
            this.ApplicationController.EventManager.ProductViewChanged += this.OnProductViewChanged;

            this.InputManager = ServiceLocator.Get<IInputRequestProvider>();
            this.InputManager.RequestsChanged += this.OnRequestsChanged;
        }

        public string Name
        {
            get { return ApplicationController.Name; }
        }

        public string DisplayName
        {
            get { return ApplicationController.DisplayName; }
        }

        public string[] Names
        {
            get
            {
                // Only initialized controllers are listed, so a name can still resolve in the
                // lookups below even when it is missing here.
                return this.ApplicationController.ProcessControllers.Where(pc => pc.IsInitialized).Select(x => x.Name).ToArray();
            }
        }

        public string GetDisplayName(string measurementSystemName)
        {
            // SingleOrDefault throws if two controllers share the name; an unknown name yields an
            // empty string rather than null.
            var processController = this.ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == measurementSystemName);
            if (processController != null)
            {
                return processController.DisplayName;
            }

            return string.Empty;
        }

        public virtual void RequestStart(string processControllerName)
        {
            var processController = ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == processControllerName);
            // An unknown name is silently ignored by the null-conditional call; the same holds for
            // RequestStop.
            processController?.Start();
        }

        public virtual void RequestStop(string name)
        {
            var processController = ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == name);
            processController?.Stop();
        }

        public bool GetIsRunning()
        {
            // True as soon as any one controller runs, and false when there are no controllers at
            // all.
            return ApplicationController.ProcessControllers.Any(x => x.IsRunning);
        }

        public bool GetIsRunning(string name)
        {
            var processController = ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == name);
            return processController != null && processController.IsRunning;
        }

        public event ProcessControllerStartStopEventHandler IsRunningChanged;

        public string GetState(string processControllerName)
        {
            // Returns null both for an unknown name and for a controller whose State is null.
            return ApplicationController.ProcessControllers.SingleOrDefault(x => x.Name == processControllerName)?.State;
        }

        public event ProcessControllerStateChangedEventHandler StateChanged;

        public event ProductChangedEventHandler ProductChanged;

        public virtual IProductDescription GetProductInfo(string processControllerName)
        {
            return ApplicationController.ProcessControllers[processControllerName]?.ProductDescription;
        }

        public virtual IProductDescription[] GetAvailableProducts(string measurementSystemName)
        {
            // Each matching description is updated in place before it is returned, so CanRequest
            // and CannotRequestMessage reflect the device serials of the named controller at the
            // time of this call.
            return ApplicationController.ConfigurationProvider.GetDescriptions().Where(x => x.MeasurementSystem == measurementSystemName).Select(x => this.UpdateCanRequestProduct(x, measurementSystemName)).ToArray();
        }

        public virtual void RequestProductChange(string name, IProductDescription productInfo)
        {
            // A null product skips every check and fires the change request with a null
            // definition.
            if (productInfo == null)
            {
                ApplicationController.EventManager.Fire("topic://ApplicationController/ProductChangeRequest", this, new ProductChangeEventArgs(name, null));
                return;
            }

            // The requestability is recomputed here instead of trusting the flag on the passed
            // object, because expiry depends on the current time.
            this.UpdateCanRequestProduct(productInfo, name);
            if (!productInfo.CanRequest)
            {
                // Throws a plain Exception carrying the localized reason, so callers see why the
                // product was refused.
                throw new Exception(productInfo.CannotRequestMessage);
            }

            var productDefinition = ApplicationController.ConfigurationProvider.GetDefinition(productInfo);
            ApplicationController.EventManager.Fire("topic://ApplicationController/ProductChangeRequest", this, new ProductChangeEventArgs(name, productDefinition));
        }

        /// <summary>
        /// Mutates and returns the same description. Unencrypted descriptions, and those without
        /// encryption info, are always requestable; encrypted ones are refused when expired or when
        /// no device serial matches.
        /// </summary>
        protected virtual IProductDescription UpdateCanRequestProduct(IProductDescription description, string processControllerName)
        {
            if (description is null)
            {
                return null;
            }

            var encryptionInfo = description.EncryptionInfo;
            if (!description.IsEncrypted || encryptionInfo == null)
            {
                description.CanRequest = true;
                description.CannotRequestMessage = null;
                return description;
            }

            // DateTime.MinValue means no expiry. Otherwise a full day of grace is added: an
            // expiration at time T is still requestable until the current UTC time passes T plus
            // 24 hours.
            bool isExpired = encryptionInfo.ExpirationDate != DateTime.MinValue && CalrefenDateTime.UtcNow > (encryptionInfo.ExpirationDate + TimeSpan.FromDays(1));
            if (isExpired)
            {
                var message = (string)new LocalizableText("ProductRequestError_Expired {0:ExpirationDate}", new object[] { encryptionInfo.ExpirationDate });
                description.CanRequest = false;
                description.CannotRequestMessage = message;
                return description;
            }

            // With a name, only that controller's serials are used; with null, those of every
            // controller. An unknown name gives a null entry, which OfType drops, leaving an empty
            // serial array.
            var deviceSerials = (processControllerName != null
                                    ? new[] { this.ApplicationController.ProcessControllers.FirstOrDefault(x => x.Name == processControllerName) }
                                    : this.ApplicationController.ProcessControllers.ToArray())
                                .OfType<IProcessControllerInternal>()
                                .SelectMany(x => x.GetMeasurementUnits().OfType<ISpectralMeasurementUnit>()).ToList()
                                .Select(x => x.DeviceSerial).ToArray();
            // The allowed serials are wrapped in a PredictionDataFile only to reuse its
            // HasDeviceSerialMatch check against the collected serials.
            bool deviceSerialMatch = new PredictionDataFile { DeviceSerialNumber = description.EncryptionInfo.AllowedDeviceSerials }.HasDeviceSerialMatch(deviceSerials);
            if (deviceSerialMatch)
            {
                description.CanRequest = true;
                description.CannotRequestMessage = null;
                return description;
            }

            var cannotRequestMessage = (string)"ProductRequestError_InvalidSerial".ToLocalizableText();
            description.CanRequest = false;
            description.CannotRequestMessage = cannotRequestMessage;
            return description;
        }

        public bool CanExecuteSampleMeasurement(string processControllerName, string measurementUnitName)
        {
            // A sample measurement is allowed only while no product is loaded on the controller,
            // and only if the controller reports that the unit can be read.
            var processController = ApplicationController.ProcessControllers.FirstOrDefault(x => x.Name == processControllerName);
            return processController != null
                   && processController.ProductDescription == null
                   && processController.CanExecuteReading(measurementUnitName);
        }

        public List<IResult> ExecuteSampleMeasurement(string processControllerName, string measurementUnitName)
        {
            if (!CanExecuteSampleMeasurement(processControllerName, measurementUnitName))
            {
                throw new InvalidOperationException("!CanExecuteSampleMeasurement");
            }

            // First cannot fail here because the check above has already found the controller.
            var processController = ApplicationController.ProcessControllers.First(x => x.Name == processControllerName);

            var routputs = processController.ExecuteReading(measurementUnitName);
            // The capacity is the number of outer groups, not the number of channels, so it is
            // only an initial size.
            var result = new List<IResult>(routputs.Count);
            // Channel data that is neither spectral nor numerical is skipped and produces no
            // result.
            foreach (var channelData in routputs.SelectMany(x => x))
            {
                var spectralChannel = channelData as SpectralChannelData;
                if (spectralChannel != null)
                {
                    // Single throws unless exactly one output definition exists for the spectrum's
                    // source type.
                    var resultDefinition = processController.GetOutputResultDefinitionsForSpectralChannelType(measurementUnitName, spectralChannel.Data.ExtendedInfo.SourceType).Single();
                    result.Add(new SpectrumResult(spectralChannel.Data, resultDefinition.Output));
                    continue;
                }

                var numericalChannel = channelData as NumericalChannelData;
                if (numericalChannel != null)
                {
                    var resultsDefinitions = processController.GetOutputResultDefinitionsForNumericalChannelType(measurementUnitName, numericalChannel.NumericalMeasurementType);
                    // One definition is used directly. With several, the one whose ResultLabel
                    // equals the channel's SourceName is chosen, and Single throws if none or more
                    // than one match.
                    var resultDefinition = resultsDefinitions.Count == 1 ? resultsDefinitions.First() : resultsDefinitions.Single(x => x.Output.ResultLabel == channelData.SourceName);
                    result.Add(new DoubleResult(numericalChannel.Data, resultDefinition.Output));
                    continue;
                }
            }

            return result;
        }

        public UserCalibrationInfo GetUserCalibrationInfo(string processControllerName, string measurementUnitName)
        {
            var processController = ApplicationController.ProcessControllers.FirstOrDefault(x => x.Name == processControllerName) as IProcessControllerInternal;
            // Returns null when the controller is missing, is not an IProcessControllerInternal,
            // or the unit does not support user calibration.
            if (!(processController?.GetMeasurementUnit(measurementUnitName) is ISupportUserCalibration measurementUnit))
            {
                return null;
            }

            return measurementUnit.GetUserCalibrationInfo();
        }

        /// <summary>
        /// Unlike GetUserCalibrationInfo, this does no checks: an unknown name makes First throw,
        /// and an unsupported controller or unit makes a cast throw InvalidCastException.
        /// </summary>
        public virtual void ExecuteUserCalibration(string processControllerName, string measurementUnitName)
        {
            ((ISupportUserCalibration)((IProcessControllerInternal)ApplicationController.ProcessControllers.First(x => x.Name == processControllerName)).GetMeasurementUnit(measurementUnitName)).ExecuteUserCalibration();
        }

        public event EventHandler RequestsChanged;

        #region Implementation of IInputRequestProvider

        public InputRequestCollection GetRequests()
        {
            return InputManager.GetRequests();
        }

        public InputRequestCollection GetRequests(string group)
        {
            return InputManager.GetRequests(group);
        }

        public void Respond(IInputResponse response)
        {
            InputManager.Respond(response);
        }

        #endregion Implementation of IInputRequestProvider

        /// <summary>
        /// Nothing in this class assigns this property; GetSelectedViewNameToShow only returns its
        /// current value.
        /// </summary>
        public string SelectedViewNameToShow { get; set; }

        public event ProductViewChangeEventHandler ProductViewChanged;

        public string GetSelectedViewNameToShow()
        {
            return SelectedViewNameToShow;
        }

        public AlignmentCalibrationInfo GetAlignmentCalibrationInfo(string processControllerName, string measurementUnitName)
        {
            // The as-cast yields null for controllers without alignment calibration support, so a
            // missing controller and an unsupported one both return null.
            var processController = ApplicationController.ProcessControllers.FirstOrDefault(x => x.Name == processControllerName) as IProcessControllerWithAlignmentCalibration;
            if (processController == null)
            {
                return null;
            }

            return processController.GetAlignmentCalibrationInfo(measurementUnitName);
        }

        /// <summary>
        /// First throws on an unknown name, and the cast throws if the controller does not support
        /// alignment calibration.
        /// </summary>
        public virtual void ExecuteAlignmentCalibration(string processControllerName)
        {
            ((IProcessControllerWithAlignmentCalibration)this.ApplicationController.ProcessControllers.First(x => x.Name == processControllerName)).ExecuteAlignmentCalibration();
        }

        private void OnProductChanged(object sender, ProductChangeEventArgs args)
        {
            // The forwarding handlers keep the original sender and arguments, so subscribers
            // cannot tell that the event passed through this provider.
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

        private void OnRequestsChanged(object sender, EventArgs args)
        {
            // Raised when the located input request provider reports a change, so listeners here
            // can re-read GetRequests.
            RequestsChanged?.Invoke(sender, args);
        }

        private void OnProductViewChanged(object sender, ProductViewChangedArgs args)
        {
            ProductViewChanged?.Invoke(sender, args);
        }
    }
}
