/*
 * A digital input channel for one clamp, read through the first linked buslink.
 * PostSubcomponentsInit builds attributes for the clamp's port 1 as digital input, then asks the
 * buslink for the clamp's type. It throws if the reported type is known and is not a digital
 * input. If either base init or GetClampType fails, the channel is marked uninitialized and the
 * method throws. OnReading reads the process data and turns its first byte into BitArrayLength
 * booleans. AdvertiseAndCheckInternal rejects another IBeckhoffClamp that uses the same buslink
 * and clamp while both parent devices are enabled.
 */
using System.Linq;
using System.ServiceModel;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Beckhoff
{
    [ComposableType(ComposableKind.DigitalInput, "BeckhoffKl1408DigIn", "BeckhoffKl1xxxDigIn")]
    public class BeckhoffKl1xx8DigIn : DigitalInputChannelBase, IBeckhoffClamp
    {
        BuslinkObjectAttributes _buslinkObject;

        public override string GenericRootName
        {
            get { return "KL1xxx"; }
        }

        /// <summary>
        /// The first linked buslink, or null when none is linked.
        /// </summary>
        public IBuslink Buslink => Buslinks.FirstOrDefault();

        public BeckhoffClampConfig BeckhoffClampConfig
        {
            get
            {
                // A new object on every get: one port, offset 0, one data byte, input only. By the
                // constructor's formula that gives 1 input byte and 0 output bytes.
                return new BeckhoffClampConfig(BusChannelType.DigitalIO, Clamp, 1, 0, 1, BusDirection.AnalogInput);
            }
        }

        [Property("Clamp", "Beckhoff_Clamp", "Hardware Reference", "Beckhoff_Clamp_Description", 1u, 1u, 64u)]
        public uint Clamp { get; set; }

        [ComposableLink(ComposableKind.CommunicationDevice, new[] { "BeckhoffBuslinkInterface", "BeckhoffEtherCATInterface", "BeckhoffAmsLink", "BeckhoffBk9000Type" }, 0, 1, 1)]
        public IComposableCollection<IBuslink> Buslinks { get; set; }


        [Property("bitarraylength", "No. Of Bits", "Hardware Reference", "Number of bits exposed", 8u, IsReadonly = true, IsPersisted = false,
            AvailableValues = new object[] { 1u, 2u, 4u, 8u },
            EditorType = EditorType.ComboBox)]
        public uint BitArrayLength { get; set; }


        public override bool PostSubcomponentsInit()
        {
            var success = base.PostSubcomponentsInit();
            if(success)
            {
                // Port 1 of the configured clamp, read as digital input.
                _buslinkObject = new BeckhoffBuslinkObjectAttributes { ClampNumber = Clamp, Direction = BusDirection.AnalogInput, ObjectType = BusChannelType.DigitalIO, PortNumber = 0x01 };

                BusChannelType clampType;
                BusDirection clampDirection;
                success = Buslink.GetClampType((ushort)Clamp, out clampType, out clampDirection);
                // Throws only when the buslink reported a definite type and direction that are not
                // digital input. A None in either value is taken as unknown and passes. For
                // example, a clamp reported as digital output throws.
                if (success && clampDirection != BusDirection.None && clampType != BusChannelType.None
                    && (clampDirection != BusDirection.AnalogInput || clampType != BusChannelType.DigitalIO))
                {
                    throw new ComposableException(UniqueID, "Type of clamp does not match", Name);
                }
            }
            else
            {
                _buslinkObject = null;
            }

            // Set before the throw so that a failed init leaves the channel marked uninitialized.
            IsInitialized = success;
            if (!success)
            {
                throw new NotInitializedException(UniqueID, "Error accessing digital input channel".Localize(), Name);
            }
            // Always true, because every failure path throws instead.
            return true;
        }

        /// <summary>
        /// Reads the input bits of the clamp.
        /// </summary>
        protected override DigitalChannelData OnReading()
        {
            // Read data
            var readData = Buslink.ReadProcessData(_buslinkObject);
            // Null or empty data becomes a CommunicationException.
            if (readData == null || readData.Length == 0)
            {
                throw new CommunicationException("Can not read data from bus coupler");
            }

            // Only the first byte is used, so at most eight bits are available whatever the read
            // returns.
            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now,
                new DigitalArgument(DigitalArgument.ConvertUIntToBoolArray(readData[0], (int)BitArrayLength)));
        }

        public override int Length => (int) BitArrayLength;

        /// <summary>
        /// Allows this IComposable to become aware of another. This IComposable uses this advertisement
        /// to determine if the channel numbers of the composables are in conflict.
        /// </summary>
        /// <remarks>
        /// The alias is checked in the base class.
        /// </remarks>
        /// <param name="composable">The candidate IComposable to be checked later for a conflict</param>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            var candidate = composable as IBeckhoffClamp;
            if (candidate == null)
            {
                return;
            }

            // Both sides must use the same buslink instance and the same clamp number, and both
            // parent devices must be enabled; a channel on a disabled device never conflicts.
            if (Buslink == candidate.Buslink && 
                Clamp == candidate.Clamp && 
                IsParentDeviceEnabled() && 
                composable.IsParentDeviceEnabled())
            {
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same clamp number", Name, composable.Name);
            }
        }
    }
}
