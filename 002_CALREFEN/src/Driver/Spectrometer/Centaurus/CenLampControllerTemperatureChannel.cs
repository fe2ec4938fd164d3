/*
 * Reads the lamp controller temperature sensor chosen by Index through the first linked lamp-type
 * frame. It also relabels the Index choices shown in the property editor. The base class calls
 * GetTemperatureFromHardware only when its refresh interval has passed.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalInputChannel, "CenLampControllerTemperatureChannel")]
    public class CenLampControllerTemperatureChannel : CenTemperatureChannelBase
    {
        readonly LampGetTemperatureCmd _temperatureCmd = new LampGetTemperatureCmd();

        public override string GenericRootName => "Lamp Controller Temperature";

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Cen Lamp Frame", "Cen Combined LampMuxLed Frame", "Cen Clh711 Frame" }, 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        [Property("index", "Index", "Hardware Reference", "Index of temperature sensor", 1U,
            AvailableValues = new object[] { 1U, 2U, 3U },
            EditorType = CALREFEN.Common.Constants.EditorType.Combobox)]
        public virtual uint Index { get; set; }

        /// <summary>
        /// Runs the base update first. It then replaces the plain 1–3 choices from the attribute
        /// with annotated values that each carry a label string, keeping the same three numbers.
        /// </summary>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            properties = base.UpdateComposableProperties(properties);                        
            // First throws InvalidOperationException if no property is named "index".
            properties.First(x => x.Name == "index").AvailableValues = new object[]
            {
                new AnnotatedValue(1U, "://L/Stemperature_1"),
                new AnnotatedValue(2U, "://L/Stemperature_2"),
                new AnnotatedValue(3U, "://L/Stemperature_3")
            };
            return properties;
        }

        protected override double GetTemperatureFromHardware()
        {
            _temperatureCmd.DeviceId = (byte)Index;
            _temperatureCmd.MaxRetryCount = 3;
            // A failed command raises DataServiceException. On success, the reading is taken from
            // the command's TemperatureInC.
            if (!Frames.FirstOrDefault().ExecuteCmd(_temperatureCmd))
            {
                throw new DataServiceException(UniqueID, "error reading temperature", Name);
            }

            return _temperatureCmd.TemperatureInC;
        }
    }
}
