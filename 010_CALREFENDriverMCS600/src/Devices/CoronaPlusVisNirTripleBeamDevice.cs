/*
 * Configures a three-channel VIS-NIR device from a double-beam setup plus the channels of a
 * single-beam device. The static builder links a GarmerioReflectionTransmissionMeasurementUnit and
 * creates double-beam spectrum sources. It builds a temporary single-beam device and transfers its
 * spectrum sources and digital I/O channels here, then stops the sample channel from measuring in
 * dark behaviour. Two address properties read and write the IP address of the Sample and Bypass
 * frames located by GetFrame. The instance override assigns default addresses once the children
 * exist.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.VIS-NIR TF", "Spectrometer.PelbeVel.VIS-NIR TB")]
	public class CoronaPlusVisNirTripleBeamDevice : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		[Property("DeviceInfo", "DeviceInfo", "General", "DeviceInfo_Description", IsPersisted = false, IsReadonly = true)]
		public override string DeviceInfo
		{
			get
			{
				// The Bypass address comes first, then the Sample one; when neither frame exists
				// both getters return empty strings and the result is " / ".
				return $"{IpAddress} / {DeviceAddress}";
			}
		}

		[Property("ipaddressSB", "IP address SB", "Hardware Settings", "IpAddressSb_Description", IsPersisted = false, SortOrder = 3, EditorType = EditorType.IPAddress, MayAffectOtherProperties = true)]
		public override string DeviceAddress
		{
			get
			{
				var frame = GetFrame(SpectralMeasurementChannelType.Sample);
				// Without a Sample frame the getter yields an empty string and the setter below
				// drops the value without error; the property itself is not persisted, only the
				// frame holds the address.
				if (frame == null)
				{
					return string.Empty;
				}

				return frame.IpAddress;
			}
			set
			{
				var frame = GetFrame(SpectralMeasurementChannelType.Sample);
				if (frame == null)
				{
					return;
				}

				frame.IpAddress = value;
			}
		}

		[Property("ipaddress",
			 "IP address DB",
			 "Hardware Settings",
			 "IpAddressDb_Description",
			 IsPersisted = false,
			 SortOrder = 4,
			 EditorType = EditorType.IPAddress,
			 MayAffectOtherProperties = true)]
		public string IpAddress
		{
			get
			{
				var frame = GetFrame(SpectralMeasurementChannelType.Bypass);
				if (frame == null)
				{
					return string.Empty;
				}

				return frame.IpAddress;
			}
			set
			{
				var frame = GetFrame(SpectralMeasurementChannelType.Bypass);
				if (frame == null)
				{
					return;
				}

				frame.IpAddress = value;
			}
		}

		[ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 2)]
		public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

		[ComposableLink(ComposableKind.DigitalOutputChannel, 40, 0, 2)]
		public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

		public override void CreateChildComponents()
		{
			CreateChildComponents(this, new GarmerioReflectionTransmissionMeasurementUnit());
			// Assigned only after the children are built, because both setters look up the Bypass
			// and Sample frames and silently do nothing when GetFrame returns null.
			IpAddress = "192.168.0.101";
			DeviceAddress = "192.168.0.100";
		}

		public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
		{
			//Add unit
			device.AddLink(unit);

			// us a single beam device to create sectrum sources and channels, dont create device specific digital ios
			//create spectrum source
			CreateChildren(device, unit, ModulesDescriptorType.DBVisNIR, false, false, true, false, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 240;
			unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
			unit.WarningMinSignalLevelPercent = 75;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Accuracy;

			// The single-beam device exists only so its own setup builds the single-beam children.
			// AddSpectrumSourcesAndDioChannelsFromSingleBeamToTripeBeamDevice then transfers its
			// spectrum sources and digital I/O channels into this device. dev is not used after
			// that call.
			CoronaPlusVisNirSingleBeamDevice dev = new CoronaPlusVisNirSingleBeamDevice();
			dev.CreateChildComponents();
			SpectrometerDeviceBase.AddSpectrumSourcesAndDioChannelsFromSingleBeamToTripeBeamDevice(dev, device);

			//disable measuring channel in dark
			unit.BehaviourMappingSetDontMeasure(SpectralOperationBehavior.DarkMeasurementBehaviour, SpectralMeasurementChannelType.Sample, true);

			// scpecific values
			device.DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			device.LampShutterSwitchingTimeMs = 2500;
			device.LampShutterSwitchingOffTimeMs = 2500;
			device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
