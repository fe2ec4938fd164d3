/*
 * Publishes the status values of a composable tree as an OPC UA address space and keeps the nodes
 * current. Starting rebuilds the lookup dictionaries and launches the server, whose node callback
 * walks either an application controller's non-equipment children or an equipment's devices. For
 * each composable it builds a folder, one value node per status value, and
 * EnableOutput/DisableOutput methods plus an IsOutputEnabled flag. Once both the base service and
 * the server start, the top-level composables are subscribed. Synchronous change notifications
 * update nodes at once; other notifications go through the queue into ProcessQueueItem. Stopping
 * unsubscribes before shutting the server down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.UaFx;
using Opc.UaFx.Server;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Opc.Ua;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Services;

namespace CALREFEN.Diagnostics.Opc
{
    /// <summary>
    /// Hosted as a queue service, so asynchronous status value updates are serialized through
    /// ProcessQueueItem rather than written from each event source.
    /// </summary>
    [ComposableType(ComposableKind.CALREFEN_STACK, "CALREFEN Diagnostic OPC UA Server", "CALREFEN Diagnostic OPC UA Server")]
    public class CalrefenDiagnosticsOpcServer : QueueServiceBase
    {
        /// <summary>
        /// Keyed by measurement unit and filled during node creation. A unit met twice replaces its
        /// earlier wrapper. Unlike the dictionaries below, it is not recreated in OnStarting.
        /// </summary>
        private Dictionary<IMeasurementUnit, OpcUaMeasurentUnit> _measurementUnits = new Dictionary<IMeasurementUnit, OpcUaMeasurentUnit>();

        private OpcServer _server;
        /// <summary>
        /// Lookup from a status value description to every node showing it. It is a list because
        /// the same description can be registered under more than one composable, and
        /// ProcessStatusValue writes to all of them.
        /// </summary>
        private Dictionary<StatusValueDescription, List<OpcNode>> _outputNodes;
        /// <summary>
        /// Reverse lookup from a value node to its control nodes and owning composable, used by
        /// EnableOutput and DisableOutput.
        /// </summary>
        private Dictionary<OpcNode, OutputNodeSubNodes> _outputSubNodes;
        /// <summary>
        /// Holds only the top-level composables that got nodes. Descendants are reached through the
        /// recursive node creation, not through this collection.
        /// </summary>
        private IComposableCollection<StatusValueProvidingComposable> _composables;

        public CalrefenDiagnosticsOpcServer()
        {
            Name = "CALREFEN Diagnostic OPC UA Server".Localize();
            // Licensing is set up at construction, before any server is built;
            // StartOpcUaServerAndCreateNodes checks it again before creating the server.
            OpcUaFxAdvancedHelper.SetLicense();
            OpcUaFxAdvancedHelper.DisablePersistKeySetFlag();
        }

        protected override void InitializationComplete(bool result)
        {
            base.InitializationComplete(result);
            // The server starts automatically only when DoStart is set, and only after base
            // initialization has finished.
            if (DoStart)
            {
                Start();
            }
        }

        public override void PreSubcomponentsDeInit()
        {
            // Stops before the base deinitializes subcomponents, so event handlers are detached
            // while the composables still exist.
            this.Stop();
            base.PreSubcomponentsDeInit();
        }

        protected override ConfigurationSection OnGetConfigurationProperties()
        {
            // No configuration section is exposed; settings come only through the
            // Property-attributed members below.
            return null;
        }

        protected override void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
            ;
        }

#region Overrides

        protected override void OnStopping(bool force)
        {
            // Unsubscribing comes first so no further change event writes into nodes of a server
            // that is being disposed.
            StopListen(_composables);
            StopOpcServer();

            base.OnStopping(force);
        }

        protected override bool OnStarting()
        {
            // Fresh dictionaries on every start keep a restart from keeping nodes that belonged to
            // the previous, disposed server.
            _outputNodes = new Dictionary<StatusValueDescription, List<OpcNode>>();
            _outputSubNodes = new Dictionary<OpcNode, OutputNodeSubNodes>();
            _composables = new ComposableCollection<StatusValueProvidingComposable>();

            // Both starts run even if the first fails, so a failed base start still leaves a
            // running server that OnStopping must shut down.
            bool baseStartOk = base.OnStarting();
            bool ok = StartOpcUaServerAndCreateNodes();

            if (baseStartOk && ok)
            {
                // Subscription needs _composables and _outputNodes, which are only filled by the
                // CreateNodes callback; if either start failed, nothing is subscribed.
                StartListen(_composables);
            }

            return ok && baseStartOk;
        }

        protected override void ProcessQueueItem(QueueItem queueItem)
        {
            // Queue items that do not carry a StatusValue are ignored.
            StatusValue sv = queueItem.QueueObject as StatusValue;
            if (sv != null)
            {
                ProcessStatusValue(sv);
            }
        }

        #endregion

        [Property("ServerName", "ServerName", "OPC UA Server", "DefaultNameSpaceUriStringDescription", "CALREFEN.Diagnostics")]
        public string ServerName { get; set; }
        [Property("Protocol", "Protocol", "OPC UA Server", "ServerProtocolDescription", OpcUaProtocol.OpcTcp)]
        public OpcUaProtocol Protocol { get; set; }
        [Property("IPAddress", "IPAddress", "OPC UA Server", "ServerIpAddressDescription", "127.0.0.1")]
        public string IpAddress { get; set; }
        [Property("Port", "TCPPort", "OPC UA Server", "PortDescription", 4840)]
        public int Port { get; set; }
        [Property("AutoEnableOutputs", "AutoEnableOutputs", "Output", "AutoEnableOutputsDescription", true)]
        public bool AutoEnableOutputs { get; set; }

        private bool StartOpcUaServerAndCreateNodes()
        {
            try
            {
                OpcUaFxAdvancedHelper.CheckLicense();
                // The URI scheme comes from the Protocol setting, while host and port come from
                // IpAddress and Port. An invalid address or port throws here and ends up in the
                // catch below.
                Uri endpoint = new UriBuilder(Protocol.ToProtocolString(), IpAddress, Port).Uri;
                _server = new OpcServer(endpoint, CreateNodes) {Name = ServerName};
                // All four certificate stores sit in sibling folders under a
                // CALREFEN/CertificatesStore directory in the application data folder.
                string appStore = System.IO.Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "CALREFEN", "CertificatesStore");
                _server.CertificateStores.ApplicationStore.Path = System.IO.Path.Combine(appStore, "Application");
                _server.CertificateStores.RejectedStore.Path = System.IO.Path.Combine(appStore, "Rejected");
                _server.CertificateStores.TrustedIssuerStore.Path = System.IO.Path.Combine(appStore, "TrustedIssuer");
                _server.CertificateStores.TrustedPeerStore.Path = System.IO.Path.Combine(appStore, "TrustedPeer");
                _server.Start();
            }
            catch (Exception ex)
            {
                // Any failure, including the license check, is logged and reported as false.
                // _server may already be assigned at this point, which is why StopOpcServer guards
                // its calls.
                Logger.Error(Name, "Error while starting OPC server: " + ex.GetWellFormatedExceptionTree());
                return false;
            }
            return true;
        }

        private void CreateNodes(OpcAddressSpace opcAddressSpace)
        {
            // Only the first parent is considered when choosing which composables to publish.
            var baseComposite = this.ParentComponents.Values.First();
            IApplicationController ctrl = baseComposite as IApplicationController;
            if (ctrl != null)
            {
                // Under an application controller, every status-value-providing child except
                // equipment gets its own root folder.
                List<StatusValueProvidingComposable> composites = ctrl.GetChildComponents().Where(ce => !(ce is IEquipment)).OfType<StatusValueProvidingComposable>().ToList();
                foreach (StatusValueProvidingComposable composable in composites)
                {
                    IOpcNode rootNode;
                    CreateNodesFromStatusValueCollectionRecursive(opcAddressSpace, composable, out rootNode);
                    _composables.Add(composable);
                }
            }
            else
            {
                IEquipment equipment = baseComposite as IEquipment;
                if (equipment != null)
                {
                    // Under an equipment, only its devices that also provide status values are
                    // published.
                    var devices = equipment.GetChildComponents().OfType<IDevice>().OfType<StatusValueProvidingComposable>().ToList();
                    foreach (StatusValueProvidingComposable device in devices)
                    {
                        IOpcNode rootNode;
                        CreateNodesFromStatusValueCollectionRecursive(opcAddressSpace, device, out rootNode);
                        _composables.Add(device);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes each top-level composable and then sets every registered output node to the
        /// AutoEnableOutputs state. Because the inner loop covers all nodes, not just this
        /// composable's, the state is reapplied once per composable.
        /// </summary>
        private void StartListen(IEnumerable<StatusValueProvidingComposable> composites)
        {
            foreach (StatusValueProvidingComposable statusValueProvidingComposable in composites)
            {
                statusValueProvidingComposable.StatusValueChangedEvent += OnStatusValueChanged;
                // Turned on here so that status value changes from descendants can reach the
                // single handler attached to this top-level composable.
                statusValueProvidingComposable.EnableNotificationOfChildComponentStatusValueChanges();

                foreach (KeyValuePair<StatusValueDescription, List<OpcNode>> kvp in _outputNodes)
                {
                    foreach (OpcNode node in kvp.Value)
                    {
                        if (AutoEnableOutputs)
                        {
                            EnableOutput(node);
                        }
                        else
                        {
                            DisableOutput(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses StartListen: child notifications off, status value output off, and finally the
        /// handler detached.
        /// </summary>
        private void StopListen(IEnumerable<StatusValueProvidingComposable> composites)
        {
            foreach (StatusValueProvidingComposable statusValueProvidingComposable in composites)
            {
                statusValueProvidingComposable.DisableNotificationOfChildComponentStatusValueChanges();
                statusValueProvidingComposable.DisableStatusValueOutput(true);
                statusValueProvidingComposable.StatusValueChangedEvent -= OnStatusValueChanged;
            }
        }

        private void OnStatusValueChanged(StatusValueProvidingComposable statusprovidingcomposable, StatusValue statusvalue, bool synchronousNotification)
        {
            // Synchronous notifications are written immediately on the caller's thread. All others
            // are queued and handled later through ProcessQueueItem.
            if (synchronousNotification)
            {
                ProcessStatusValue(statusvalue);
            }
            else
            {
                EnqueItem(new QueueItem(statusvalue), false);
            }
        }

        /// <summary>
        /// Searches from the root composable for descendants of type T. It keeps those that also
        /// provide status values and removes duplicates reached by more than one path.
        /// </summary>
        private IEnumerable<StatusValueProvidingComposable> GetObservableCompositeOfType<T>() where T : class
        {
            return this.GetRootComposable().FindChildComponentsOfTypeRecursive<T>().OfType<StatusValueProvidingComposable>().Distinct();
        }

        /// <summary>
        /// Builds one folder for the composable, its value and control nodes, then recurses into
        /// child composables with this folder as the parent. The path grows with each level's
        /// source name.
        /// </summary>
        private void CreateNodesFromStatusValueCollectionRecursive(OpcAddressSpace opcAddressSpace, StatusValueProvidingComposable composable, out IOpcNode createdNode, IOpcNode parentNode = null, string path = "")
        {
            StatusValueCollection statusValues = composable.GetStatusValues();
            var childComposites = composable.GetChildComponents().OfType<StatusValueProvidingComposable>().ToList();
            createdNode = null;

            // A composable with neither status values nor status-value-providing children gets no
            // folder, and its subtree is skipped.
            if (!childComposites.Any() && !statusValues.Any())
            {
                return;
            }

            // Folder name is prefix + source name + suffix. For example, a measurement unit whose
            // source name is Unit1 becomes "[MU] Unit1". A null parent makes the folder a root of
            // the address space.
            var objectNode = parentNode == null ? new OpcFolderNode(new OpcName($"{GetComposablePrefix(composable)}{statusValues.SourceComposableName}{GetComposableSuffix(composable)}")) : new OpcFolderNode(parentNode, new OpcName($"{GetComposablePrefix(composable)}{statusValues.SourceComposableName}{GetComposableSuffix(composable)}"));
            if (parentNode == null)
            {
                opcAddressSpace.AddNode(objectNode);
            }
            else
            {
                opcAddressSpace.AddNode(objectNode, parentNode.Id);
            }

            if (composable is IMeasurementUnit measurementUnit)
            {
                // Measurement units get an extra wrapper bound to their folder, the address space
                // and the server.
                _measurementUnits[measurementUnit] = new OpcUaMeasurentUnit(measurementUnit, objectNode, opcAddressSpace, _server);
            }

            foreach (StatusValue sv in statusValues)
            {
                OpcNode valueNode;
                // The checks run in this order, so a value with an engineering unit becomes an
                // analog item even if it is static or a spectrum.
                if (sv.Description.Unit != EngineeringUnitCode.None)
                {
                    OpcAnalogItemNode analogItemNode = new OpcAnalogItemNode(objectNode, new OpcName(sv.Description.DisplayName, opcAddressSpace.DefaultNamespace))
                                                       {
                                                           DataType = sv.Description.Type.ToOpcDataType(out bool isArray)
                                                           , EngineeringUnit = new OpcEngineeringUnitInfo((int) sv.Description.Unit, EngineeringUnit.ByCode(sv.Description.Unit).DisplayName, EngineeringUnit.ByCode(sv.Description.Unit).Description)
                                                           , Value = sv.Value
                                                       };
                    valueNode = analogItemNode;
                }
                else if (sv.Description.Type == typeof(Spectrum))
                {
                    // Spectrum values use a dedicated JSON node that adds its own nodes under the
                    // folder.
                    valueNode = new OpcSpectrumJsonNode(objectNode, new OpcName(sv.Description.DisplayName, opcAddressSpace.DefaultNamespace));
                    ((OpcSpectrumJsonNode) valueNode).AddNode(opcAddressSpace, objectNode.Id);
                }
                else if (sv.Description.ValueClass == StatusValueClass.Static)
                {
                    // Static values become property nodes, which keep the value given here;
                    // ProcessStatusValue does not rewrite them.
                    OpcPropertyNode propertyNode = new OpcPropertyNode(objectNode, new OpcName(sv.Description.DisplayName, opcAddressSpace.DefaultNamespace), sv.Value)
                                                   {
                                                       DataType = sv.Description.Type.ToOpcDataType(out bool isArray),
                                                       Value = sv.Value
                                                   };
                    valueNode = propertyNode;
                }
                else
                {
                    OpcDataVariableNode variableNode = new OpcDataVariableNode(objectNode, new OpcName(sv.Description.DisplayName, opcAddressSpace.DefaultNamespace))
                                                       {
                                                           DataType = sv.Description.Type.ToOpcDataType(out bool isArray),
                                                           Value = sv.Value,
                                                       };
                    valueNode = variableNode;
                }
                opcAddressSpace.AddNode(valueNode, objectNode.Id);

                // The same description met again, under another composable, appends its node to
                // the existing list instead of replacing it.
                if (!_outputNodes.ContainsKey(sv.Description))
                {
                    _outputNodes.Add(sv.Description, new List<OpcNode>() {valueNode});
                }
                else
                {
                    _outputNodes[sv.Description].Add(valueNode);
                }

                // valueNode is declared inside the loop, so each lambda captures its own node and
                // the methods toggle only that value.
                OpcMethodNode enableOutputMethodNode = new OpcMethodNode(valueNode, "EnableOutput", new Action(() => EnableOutput(valueNode)));
                opcAddressSpace.AddNode(enableOutputMethodNode, valueNode.Id);
                OpcMethodNode disableOutputMethodNode = new OpcMethodNode(valueNode, "DisableOutput", new Action(() => DisableOutput(valueNode)));
                opcAddressSpace.AddNode(disableOutputMethodNode, valueNode.Id);
                // IsOutputEnabled starts without a value until EnableOutput or DisableOutput
                // writes it.
                OpcPropertyNode isOutputEnabledPropertyNode = new OpcPropertyNode(valueNode, "IsOutputEnabled") {DataType = OpcDataType.Boolean};
                opcAddressSpace.AddNode(isOutputEnabledPropertyNode, valueNode.Id);

                // Registers the control nodes under the value node so EnableOutput and
                // DisableOutput can find them from the node alone.
                _outputSubNodes.Add(valueNode,
                                    new OutputNodeSubNodes(enableOutputMethodNode, disableOutputMethodNode, isOutputEnabledPropertyNode, sv.Description, composable));
            }

            foreach (var childComposite in childComposites)
            {
                IOpcNode subObjectNode;
                CreateNodesFromStatusValueCollectionRecursive(opcAddressSpace, childComposite, out subObjectNode, objectNode, string.IsNullOrEmpty(path) ? $"{statusValues.SourceComposableName}/" : $"{path}/{statusValues.SourceComposableName}/");
            }
        }

        private string GetComposableSuffix(IComposable composable)
        {
            // Only spectrometer devices get a suffix, and only when they are not profiled
            // themselves but have a profiled parent. For example, such a device shown as "Ch1"
            // gets " (Ch1)" appended.
            SpectrometerDeviceBase c = composable as SpectrometerDeviceBase;
            if (c != null)
            {
                if (composable is ProfiledDevice)
                {
                    return "";
                }
                if (composable.ParentComponents.Values.Any(a => a is ProfiledDevice))
                {
                    return $" ({c.DisplayName})";
                }
            }
            return "";
        }

        private string GetComposablePrefix(IComposable composable)
        {
            // The first matching check wins, so order matters. A channel that is both input and
            // output gets the output tag, and an IDevice is tagged [DEV] before any channel or
            // spectral check is tried.
            if (composable is IApplicationController)
            {
                return "[APP] ";
            }
            if (composable is IProcessController)
            {
                return "[PC] ";
            }
            if (composable is IIOInterface)
            {
                return "[IO] ";
            }
            if (composable is IProcessPerformanceMonitor)
            {
                return "[PM] ";
            }
            if (composable is IMeasurementUnit)
            {
                return "[MU] ";
            }
            if (composable is IDevice)
            {
                return "[DEV] ";
            }
            if ((composable is IDigitalInputChannel) && !(composable is IDigitalOutputChannel))
            {
                return "[DIC] ";
            }
            if (composable is IDigitalOutputChannel)
            {
                return "[DOC] ";
            }
            if ((composable is INumericalInputChannel) && !(composable is INumericalOutputChannel))
            {
                return "[NIC] ";
            }
            if (composable is INumericalOutputChannel)
            {
                return "[NOC] ";
            }
            if (composable is ISpectralModule)
            {
                return "[MOD] ";
            }
            if (composable is ISpectralMultiplexerControl)
            {
                return "[MUX] ";
            }
            if (composable is ISpectrumSourceActionCommand)
            {
                return "[SSS] ";
            }
            if (composable is ILampControl)
            {
                return "[LC] ";
            }
            if (composable is SpectralFrameBase)
            {
                return "[SF] ";
            }
            if (composable is ISpectrometerInterface)
            {
                return "[IF] ";
            }
            // The fallback puts the full type name in brackets and, unlike the fixed tags, adds no
            // trailing space.
            return $"[{composable.GetType()}]";
        }

        private void EnableOutput(OpcNode node)
        {
            try
            {
                // Nodes without registered control nodes are ignored. Otherwise the composable's
                // output is switched on and IsOutputEnabled is published to clients.
                if (_outputSubNodes.TryGetValue(node, out OutputNodeSubNodes subNodes))
                {
                    subNodes.Composable.EnableStatusValueOutput(subNodes.StatusValueDescription);
                    subNodes.IsOutputEnabledPropertyNode.Value = true;
                    subNodes.IsOutputEnabledPropertyNode.ApplyChanges(_server.SystemContext);
                }
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, because this runs both from StartListen
                // and from OPC method calls made by clients.
                Logger.Error(Name, $"Error while enabling output for {node?.Id}: {e.GetWellFormatedExceptionTree()}");
            }
        }

        private void DisableOutput(OpcNode node)
        {
            try
            {
                // Mirror of EnableOutput: the composable's output is switched off and
                // IsOutputEnabled is set to false.
                if (_outputSubNodes.TryGetValue(node, out OutputNodeSubNodes subNodes))
                {
                    subNodes.Composable.DisableStatusValueOutput(subNodes.StatusValueDescription);
                    subNodes.IsOutputEnabledPropertyNode.Value = false;
                    subNodes.IsOutputEnabledPropertyNode.ApplyChanges(_server.SystemContext);
                }
            }
            catch (Exception e)
            {
                Logger.Error(Name, $"Error while disabling output for {node?.Id}: {e.GetWellFormatedExceptionTree()}");
            }
        }

        private void StopOpcServer()
        {
            try
            {
                // Stop comes before Dispose. If the server was never created, the resulting
                // exception is caught and logged here instead of breaking OnStopping.
                _server.Stop();
                _server.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error(Name, $"Error while shutting down OPC Server: " + e.GetWellFormatedExceptionTree());
            }
        }

        private void ProcessStatusValue(StatusValue sv)
        {
            // Descriptions that never got a node are skipped. Every node registered for the
            // description is updated.
            if (_outputNodes.TryGetValue(sv.Description, out List<OpcNode> nodes))
            {
                foreach (OpcNode node in nodes)
                {
                    OpcSpectrumJsonNode specNode = node as OpcSpectrumJsonNode;
                    if (specNode != null)
                    {
                        // Spectrum nodes receive the value cast to Spectrum; a value of another
                        // type is passed on as null.
                        specNode.SetValue(sv.Value as Spectrum, _server.SystemContext);
                        continue;
                    }

                    // Analog items and data variables get the new value, and ApplyChanges
                    // publishes it. Nodes matching none of the three types keep the value they
                    // had.
                    OpcAnalogItemNode analogNode = node as OpcAnalogItemNode;
                    if (analogNode != null)
                    {
                        analogNode.Value = sv.Value;
                        analogNode.ApplyChanges(_server.SystemContext);
                        continue;
                    }

                    OpcDataVariableNode dataVariableNode = node as OpcDataVariableNode;
                    if (dataVariableNode != null)
                    {
                        dataVariableNode.Value = sv.Value;
                        dataVariableNode.ApplyChanges(_server.SystemContext);
                        continue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Groups a value node's Enable/Disable method nodes and IsOutputEnabled flag with the
    /// description and composable the output calls need.
    /// </summary>
    public class OutputNodeSubNodes
    {
        public OutputNodeSubNodes(OpcMethodNode enableOutputMethodNode, OpcMethodNode disableOutputMethodNode, OpcPropertyNode isOutputEnabledPropertyNode, StatusValueDescription statusValueDescription, StatusValueProvidingComposable composable)
        {
            EnableOutputMethodNode = enableOutputMethodNode;
            DisableOutputMethodNode = disableOutputMethodNode;
            IsOutputEnabledPropertyNode = isOutputEnabledPropertyNode;
            StatusValueDescription = statusValueDescription;
            Composable = composable;
        }

        public OpcMethodNode EnableOutputMethodNode { get; }
        public OpcMethodNode DisableOutputMethodNode { get; }
        public OpcPropertyNode IsOutputEnabledPropertyNode { get; }
        public StatusValueDescription StatusValueDescription { get; }
        public StatusValueProvidingComposable Composable { get; }
    }
}
