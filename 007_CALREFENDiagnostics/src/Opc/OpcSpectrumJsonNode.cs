/*
 * Shows a Spectrum in the OPC UA address space as a string variable that holds the spectrum's
 * JSON. It has a child property, Wavelengths, that holds the first line of the wavelength array.
 * AddNode registers this node before its child, and RemoveNode takes them out in the reverse
 * order. SetValue refreshes both values and publishes them with a single ApplyChanges call.
 */
using Opc.UaFx;
using CALREFEN.Common.Data;
using CALREFEN.Data;
using System;
using Opc.Ua;
using CALREFEN.Common.Extensions;
using Opc.UaFx.Server;

namespace CALREFEN.Diagnostics.Opc
{
    public class OpcSpectrumJsonNode : OpcDataVariableNode<string>
    {
        public OpcNode ParentNode { get; }

        public OpcPropertyNode<Double[]> Wavelengths { get; }

        public OpcSpectrumJsonNode(OpcNode parentNode, OpcName opcName)
            : base(parentNode, opcName)
        {
            ParentNode = parentNode;
            Wavelengths = new OpcPropertyNode<Double[]>(this, new OpcName(nameof(Wavelengths)));
        }

        public void SetValue(Spectrum spectrum, OpcContext context)
        {
            // Both values are set before ApplyChanges, so one call publishes the JSON and the
            // wavelengths together.
            Value = spectrum.ToJson();
            Wavelengths.Value = spectrum.WavelengthArray.GetLine(0);

            ApplyChanges(context, true);
        }

        public void AddNode(OpcAddressSpace addressSpace, OpcNodeId parentNodeId)
        {
            addressSpace.AddNode(this, parentNodeId);
            // The child is added under this node's own Id, so this node has to be in the address
            // space first.
            addressSpace.AddNode(Wavelengths, Id);
        }

        public void RemoveNode(OpcAddressSpace addressSpace, OpcNodeId parentNodeId)
        {
            // The child is removed before its parent, the reverse of the order in AddNode.
            addressSpace.RemoveNode(Wavelengths);
            addressSpace.RemoveNode(this);
        }
    }
}
