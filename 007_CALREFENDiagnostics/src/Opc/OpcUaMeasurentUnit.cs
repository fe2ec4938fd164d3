/*
 * Shows a measurement unit's hardware trigger in the OPC UA address space. The constructor builds
 * a HardwareTrigger folder under the given folder, holding an IsSupported property, a Trigger
 * method and a writable bool TriggerInputValue variable. IsSupported becomes true once the unit
 * reports IsInitialized as true and lists the hardware trigger mode. Calling the method, or
 * writing true to the input variable, signals a hardware trigger to each simulated spectrometer
 * module among the unit's child components.
 */
using System;
using System.Linq;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Helpers;
using Opc.UaFx;
using Opc.UaFx.Server;
using CALREFEN.Composables;
using CALREFEN.Diagnostics.Opc;

namespace CALREFEN.Diagnostics.Opc
{
    internal class OpcUaMeasurentUnit
    {
        private readonly OpcServer _server;
        private readonly IMeasurementUnit _measurementUnit;
        private readonly OpcFolderNode _folderNode;
        private readonly OpcAddressSpace _opcAddressSpace;
        private OpcDataVariableNode _hardwareTriggerInputNode;
        private OpcMethodNode _hardwareTriggerMethodNode;
        private readonly OpcFolderNode _hardwareTriggerFolderNode;
        private readonly OpcPropertyNode<bool> _hardwareTriggerSupportedNode;

        public OpcUaMeasurentUnit(IMeasurementUnit measurementUnit, OpcFolderNode folderNode,
            OpcAddressSpace opcAddressSpace, OpcServer server)
        {
            _measurementUnit = measurementUnit;
            _folderNode = folderNode;
            _opcAddressSpace = opcAddressSpace;
            _server = server;


            // Only units that provide status values are subscribed. For any other unit,
            // IsSupported keeps its initial false.
            if (measurementUnit is StatusValueProvidingComposable statusValueProvider)
                statusValueProvider.StatusValueChangedEvent += OnStatusValueChanged;

            //Hardware Trigger Folder
            _hardwareTriggerFolderNode = new OpcFolderNode(_folderNode, "HardwareTrigger");
            // The folder is added first because each child below is added under its Id.
            _opcAddressSpace.AddNode(_hardwareTriggerFolderNode, _folderNode.Id);

            /*Optional Opc Node that will be set if the unit supports the hwtigger functionality*/

            _hardwareTriggerSupportedNode =
                new OpcPropertyNode<bool>(_hardwareTriggerFolderNode, "IsSupported", false);
            _opcAddressSpace.AddNode(_hardwareTriggerSupportedNode, _hardwareTriggerFolderNode.Id);

            /*Methodnode that can be invoked by the opc client to execute the hardware trigger*/

            _hardwareTriggerMethodNode =
                new OpcMethodNode(_hardwareTriggerFolderNode, "Trigger", new Action(OnHardwareTriggerInvoked));
            _opcAddressSpace.AddNode(_hardwareTriggerMethodNode, _hardwareTriggerFolderNode.Id);

            //Input Node
            _hardwareTriggerInputNode = new OpcDataVariableNode<bool>(_hardwareTriggerFolderNode,
                new OpcName("TriggerInputValue", _opcAddressSpace.DefaultNamespace), false);
            // When a client writes the variable, this callback runs, and its return value is the
            // value passed back.
            _hardwareTriggerInputNode.WriteVariableValueCallback = OnSetHardwareTriggerInput;

            _opcAddressSpace.AddNode(_hardwareTriggerInputNode, _hardwareTriggerFolderNode.Id);
        }

        private void OnStatusValueChanged(StatusValueProvidingComposable statusvalueprovidingcomposable,
            StatusValue statusvalue, bool synchronousnotification)
        {
            // Both checks cast Value to bool, so the IsInitialized status value must carry a bool.
            if (statusvalue.Description.Name == "IsInitialized" && (bool) statusvalue.Value) OnInitialized();

            if (statusvalue.Description.Name == "IsInitialized" && !(bool) statusvalue.Value) OnDeitialized();
        }

        private void OnDeitialized()
        {
        }

        private void OnInitialized()
        {

            // IsSupported is only ever set to true here. Nothing in this class sets it back to
            // false.
            if (_measurementUnit.AvailableTriggerModes.Contains(TriggerMode.Hardware))
            {
                _hardwareTriggerSupportedNode.Value = true;
                _hardwareTriggerSupportedNode.ApplyChanges(_server.SystemContext);
                
            }
        }

        private OpcVariableValue<object> OnSetHardwareTriggerInput(OpcWriteVariableValueContext context,
            OpcVariableValue<object> value)
        {
            //If the passed on variant is a bool and is true, triggers the hardware
            if (value.Value is bool boolValue && boolValue) SetHardwareTrigger();

            return value;
        }

        private void OnHardwareTriggerInvoked()
        {
            // Pulses the input node: true, then the trigger, a 50 ms pause, and false again.
            // Clients watching TriggerInputValue can see both edges, and the calling thread is
            // blocked for the pause.
            _hardwareTriggerInputNode.Value = true;
            _hardwareTriggerInputNode.ApplyChanges(_server.SystemContext);
            SetHardwareTrigger();
            System.Threading.Thread.Sleep(50);
            _hardwareTriggerInputNode.Value = false;
            _hardwareTriggerInputNode.ApplyChanges(_server.SystemContext);
        }

        private void SetHardwareTrigger()
        {
            //Get all simulated spectrometer modules and trigger them
            foreach (var spectrometer in _measurementUnit.GetAllChildComponents().OfType<SimSpectrometerModule>()
                .Distinct())
                spectrometer.SignalHardwareTrigger();
        }
    }
}
