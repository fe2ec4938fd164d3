/*
 * Builds spectrometer module layouts and creates linked hardware components for MCS600 and
 * Garmerio systems. CreateMcs600Modules first picks one frame kind from the layout type. It then
 * builds one to four spectrometer modules, gives each a slot index, module index and spectral
 * range, and links them all to that one shared frame. Each module goes into a sample, bypass,
 * tumble or wide-range role on a ModulesDescriptor. Each Create method builds one component and
 * links it to a frame or to digital channels, disposing it before rethrowing if that fails. The
 * string constants are type identifiers that attributes use to register composable types and the
 * links they accept.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using System;

namespace CALREFEN.Driver.MCS600
{
  internal class Mcs600ComposableHelper
  {
    /// <summary>
    /// Configuration type names, grouped by device family; the tumble, zinc and hardware groups
    /// below follow the same pattern.
    /// </summary>
    public const string CoronaPlus45Type = "Spectrometer.CORONA PLUS.45 DB";
    public const string CoronaPlusRemoteVisSingleBeamType = "Spectrometer.CORONA PLUS.Remote VIS SB";
    public const string CoronaPlusRemoteVisSingleBeamAType = "Spectrometer.CORONA PLUS.Remote VIS SB A";
    public const string CoronaPlusRemoteNir22SingleBeamType = "Spectrometer.CORONA PLUS.Remote NIR 2,2 SB";
    public const string CoronaPlusRemoteVisDoubleBeamType = "Spectrometer.CORONA PLUS.Remote VIS DB";
    public const string CoronaPlusRemoteVisDoubleBeamAType = "Spectrometer.CORONA PLUS.Remote VIS DB A";
    public const string CoronaPlusRemoteNir22DoubleBeamType = "Spectrometer.CORONA PLUS.Remote NIR 2,2 DB";
    public const string CoronaPlusVisNirSingleBeamType = "Spectrometer.CORONA PLUS.VIS-NIR SB";
    public const string CoronaPlusVisNirDoubleBeamType = "Spectrometer.CORONA PLUS.VIS-NIR DB";
    public const string CoronaPlusVisNir22SingleBeamType = "Spectrometer.CORONA PLUS.VIS-NIR 2,2 SB";
    public const string CoronaPlusVisNir22DoubleBeamType = "Spectrometer.CORONA PLUS.VIS-NIR 2,2 DB";
    public const string CoronaPlusSpotType = "Spectrometer.CORONA PLUS.Spot";

    public const string Ofr104CoronaPlusRemoteVisDoubleBeamType = "Spectrometer.OFR104.CORONA PLUS.Remote VIS DB";
    public const string Ofr104CoronaPlusRemoteVisNirDoubleBeamType = "Spectrometer.OFR104.CORONA PLUS.Remote VIS-NIR DB";
    public const string Ofr104CoronaPlusRemoteVisTripleBeamType = "Spectrometer.OFR104.CORONA PLUS.Remote VIS TB";
    public const string Ofr104CoronaPlusRemoteVisNirTripleBeamType = "Spectrometer.OFR104.CORONA PLUS.Remote VIS-NIR TB";
    public const string Ofr155CoronaPlusRemoteVisSingleBeamType = "Spectrometer.OFR155.CORONA PLUS.Remote VIS SB";
    public const string Ofr155CoronaPlusRemoteVisNirSingleBeamType = "Spectrometer.OFR155.CORONA PLUS.Remote VIS-NIR SB";

    //tumble settings
    public const string CoronaPlusRemoteVisSingleBeamType_T = "Spectrometer.CORONA PLUS.Remote VIS SB T";
    public const string CoronaPlusRemoteVisSingleBeamAType_T = "Spectrometer.CORONA PLUS.Remote VIS SB A T";
    public const string CoronaPlusRemoteVisDoubleBeamType_T = "Spectrometer.CORONA PLUS.Remote VIS DB T";
    public const string CoronaPlusRemoteVisDoubleBeamAType_T = "Spectrometer.CORONA PLUS.Remote VIS DB A T";
    public const string CoronaPlusVisNirSingleBeamType_T = "Spectrometer.CORONA PLUS.VIS-NIR SB T";
    public const string CoronaPlusVisNirDoubleBeamType_T = "Spectrometer.CORONA PLUS.VIS-NIR DB T";
    public const string Mcs621Type = "Spectrometer.MCS600.MCS621 SB";

    public const string Mcs600DoubleBeamType = "Spectrometer.MCS600.MCS600 DB";
    public const string Mcs600DoubleBeamType_WithoutShutter = "Spectrometer.MCS600.MCS600 DB woS";
    public const string Mcs600DoubleBeamType_WithFlash = "Spectrometer.MCS600.MCS600 DB wF";
    public const string Mcs600WideRangeSingleBeamType = "Spectrometer.MCS600.VIS-NIR SB";
    public const string Mcs600WideRangeDoubleBeamType = "Spectrometer.MCS600.VIS-NIR DB";
    public const string Mcs600ArmorDoubleBeamType = "Spectrometer.MCS600.ARMOR";
    public const string Mcs621Type_R = "Spectrometer.MCS600.MCS621 SB R";
    public const string Mcs621Type_SVS = "Spectrometer.MCS600.MCS621 SB SVS";
    public const string Mcs600WideRangeSingleBeamType_R = "Spectrometer.MCS600.VIS-NIR SB R";
    public const string Mcs600WideRangeDoubleBeamType_R = "Spectrometer.MCS600.VIS-NIR DB R";
    public const string Mcs600DoubleBeamType_WithoutShutter_R = "Spectrometer.MCS600.MCS600 DB woS R";
    public const string Mcs600DoubleBeamType_WithFlash_R = "Spectrometer.MCS600.MCS600 DB wF R";
    // Zinc Settings
    public const string CoronaPlusVisTripleBeamType = "Spectrometer.CORONA PLUS.VIS TF";
    public const string CoronaPlusVisNirTripleBeamType = "Spectrometer.CORONA PLUS.VIS-NIR TF";
    public const string Mcs600VisTripleBeamPelbeVelType = "Spectrometer.PelbeVel.MCS600 Rack VIS TB";
    // Hardware types
    public const string SpectrometerMcs600ModuleType = "MCS600|CORONA PLUS Module";
    /// <summary>
    /// Registers Mcs600SpectrometerContinuousLamp as a composable type.
    /// </summary>
    public const string SpectrometerMcs600LampType = "MCS600|CORONA PLUS Lamp";
    public const string SpectrometerMcs600FlashLampType = "MCS600 Flash Lamp";
    public const string SpectrometerMcs600MuxType = "MCS600|CORONA PLUS Multiplexer";
    /// <summary>
    /// Used by Mcs600SpectrometerDigIn and its simulation converter, so both resolve to the same
    /// composable type.
    /// </summary>
    public const string SpectrometerMcs600DigInType = "MCS600|CORONA PLUS Digital In";
    public const string SpectrometerMcs600DigOutType = "MCS600|CORONA PLUS Digital Out";
    /// <summary>
    /// Frame links on lamps and digital channels accept only composables of this type.
    /// </summary>
    public const string SpectrometerMcs600FrameType = "MCS600|CORONA PLUS Frame";

    /// <summary>
    /// Identifiers for the Garmerio hardware family, alongside the MCS600 set above.
    /// </summary>
    public const string SpectrometerPelbeVelModuleType = "GARMERIO Module";
    public const string SpectrometerPelbeVelLampType = "GARMERIO Lamp";
    public const string SpectrometerPelbeVelDigInType = "GARMERIO Digital In";
    public const string SpectrometerPelbeVelDigOutType = "GARMERIO Digital Out";
    public const string SpectrometerPelbeVelFrameType = "GARMERIO Frame";

    /// <summary>
    /// Creates the modules descriptor dependent on the specified type
    /// </summary>
    /// <param name="type">Modules type</param>
    /// <param name="internalMaximumReferenceSupport">Does internal maximum reference is supported by this configuration</param>
    /// <param name="slot0Vis">Determines if we are looking at the slot 0 or slot 1 version of visnir</param>
    /// <returns>Modules descriptor</returns>
    public static ModulesDescriptor CreateMcs600Modules(ModulesDescriptorType type, bool internalMaximumReferenceSupport, bool slot0Vis)
    {
      SpectralFrameBase frame1;
      // Both Garmerio rack layouts need the Garmerio frame; every other layout, including
      // unsupported ones that later return null, gets an MCS600 frame.
      if (type == ModulesDescriptorType.GarmerioVis2BeamRackSlot0 || type == ModulesDescriptorType.GarmerioVis2BeamRackSlot1)
        frame1 = new GarmerioSpectrometerFrame();
      else
        frame1 = new Mcs600SpectrometerFrame();

      // Every module built in the switch links to this one frame instance, so all modules of a
      // layout share a single frame.
      var frame = frame1;

      // The descriptor is built before the layout is known to be supported; for an unsupported
      // type it is dropped along with the frame.
      var modules = new ModulesDescriptor(type);

      // Each case decides how many modules exist and which descriptor roles they fill; the two
      // flags matter only in the cases that read them.
      switch (type)
      {
        case ModulesDescriptorType.VisOnly:
          // slot0Vis picks the slot: true gives SlotIndex 0, false gives SlotIndex 1, and
          // ModuleIndex is 0 either way.
          var visOnly1 = new Mcs600SpectrometerModule() { SlotIndex = (uint)(slot0Vis ? 0 : 1), ModuleIndex = 0 };
          visOnly1.SpectralRange = SpectralRange.VIS;
          visOnly1.AddLink(frame, false);
          modules.SampleModule = visOnly1;
          break;

        case ModulesDescriptorType.GarmerioVis2BeamRackSlot0:
          // Garmerio modules take no ModuleIndex and are set up only by slot.
          var visOnly2 = new GarmerioSpectrometerModule() { SlotIndex = (uint)(slot0Vis ? 0 : 1) };
          visOnly2.SpectralRange = SpectralRange.VIS;
          visOnly2.AddLink(frame, false);
          modules.SampleModule = visOnly2;
          break;

        case ModulesDescriptorType.NirOnly:
          // NIR uses a fixed slot 0 and ignores both flags.
          var nirOnly = new Mcs600SpectrometerModule() { SlotIndex = 0, ModuleIndex = 0 };
          nirOnly.SpectralRange = SpectralRange.NIR;
          nirOnly.AddLink(frame, false);
          modules.SampleModule = nirOnly;
          break;

        case ModulesDescriptorType.VisOnlySlotInverted:
          var visOnly = new Mcs600SpectrometerModule() { SlotIndex = (uint)(slot0Vis ? 0 : 1), ModuleIndex = 0 };
          // Slot choice matches VisOnly, but the range is left UNKNOWN rather than VIS.
          visOnly.SpectralRange = SpectralRange.UNKNOWN;
          visOnly.AddLink(frame, false);
          modules.SampleModule = visOnly;
          break;

        case ModulesDescriptorType.WideRange:
          // The slot 0 module gets the NIR range and fills the wide-range NIR role, while the slot
          // 1 module gets VIS and becomes the main sample module, whatever the variable names say.
          var smplVis = new Mcs600SpectrometerModule() { SlotIndex = 0, ModuleIndex = 0 };
          smplVis.SpectralRange = SpectralRange.NIR;
          smplVis.AddLink(frame, false);
          modules.SampleNirPartModuleOfWideRange = smplVis;

          var smplNir = new Mcs600SpectrometerModule() { SlotIndex = 1, ModuleIndex = 0 };
          smplNir.SpectralRange = SpectralRange.VIS;
          smplNir.AddLink(frame, false);
          modules.SampleModule = smplNir;
          break;

        case ModulesDescriptorType.VisNirOf600DB:
          // Sample and bypass sit on the same slot and differ only by ModuleIndex. For example,
          // slot0Vis=true with no internal reference gives sample (slot 0, module 0) and bypass
          // (slot 0, module 1).
          var visInternalMaxRef = new Mcs600SpectrometerModule() { SlotIndex = (uint) (slot0Vis?0:1), ModuleIndex = 0 };
          visInternalMaxRef.SpectralRange = SpectralRange.VIS;
          visInternalMaxRef.AddLink(frame, false);
          modules.SampleModule = visInternalMaxRef;

          // With internal maximum reference support, one module object fills both roles, so
          // anything that changes the sample module also changes the bypass module.
          if (internalMaximumReferenceSupport)
            modules.BypassModule = visInternalMaxRef;
          else
          {
            var visExternalMaxRef = new Mcs600SpectrometerModule() { SlotIndex = (uint) (slot0Vis?0:1), ModuleIndex = 1 };
            visExternalMaxRef.SpectralRange = SpectralRange.VIS;
            visExternalMaxRef.AddLink(frame, false);
            modules.BypassModule = visExternalMaxRef;
          }
          break;
        case ModulesDescriptorType.Zinc:
          // Three VIS modules on slots 0, 1 and 2 become sample, tumble sample and bypass;
          // slot0Vis and internalMaximumReferenceSupport are ignored. The range here is set in the
          // initializer rather than afterwards.
          var smplVisTF = new Mcs600SpectrometerModule() { SlotIndex = 0, ModuleIndex = 0, SpectralRange = SpectralRange.VIS };
          smplVisTF.AddLink(frame, false);
          modules.SampleModule = smplVisTF;

          var smplVisTumble = new Mcs600SpectrometerModule() { SlotIndex = 1, ModuleIndex = 0, SpectralRange = SpectralRange.VIS };
          smplVisTumble.AddLink(frame, false);
          modules.SampleModuleT = smplVisTumble;

          var smplVisTF2 = new Mcs600SpectrometerModule() { SlotIndex = 2, ModuleIndex = 0, SpectralRange = SpectralRange.VIS };
          smplVisTF2.AddLink(frame, false);
          modules.BypassModule = smplVisTF2;
          break;
        // Garmerio slot 0 takes the sample and slot 1 the bypass; slot0Vis is not used here.
        case ModulesDescriptorType.GarmerioVis2BeamRackSlot1:
          var smplOptoVisTF = new GarmerioSpectrometerModule() { SlotIndex = 0 };
          smplOptoVisTF.SpectralRange = SpectralRange.VIS;
          smplOptoVisTF.AddLink(frame, false);
          modules.SampleModule = smplOptoVisTF;

          var smplOptoVisTF2 = new GarmerioSpectrometerModule() { SlotIndex = 1 };
          smplOptoVisTF2.SpectralRange = SpectralRange.VIS;
          smplOptoVisTF2.AddLink(frame, false);
          modules.BypassModule = smplOptoVisTF2;
          break;
        case ModulesDescriptorType.VisOnlyInvertSlotWithInternalMaxRef:
          // The sample is fixed at slot 0 with NIR range; the bypass is either the same object or
          // a separate module on slot 2.
          var visInvInternalMaxRef = new Mcs600SpectrometerModule() { SlotIndex = 0, ModuleIndex = 0 };
          visInvInternalMaxRef.SpectralRange = SpectralRange.NIR;
          visInvInternalMaxRef.AddLink(frame, false);
          modules.SampleModule = visInvInternalMaxRef;

          if (internalMaximumReferenceSupport)
            modules.BypassModule = visInvInternalMaxRef;
          else
          {
            var visInvRef2 = new Mcs600SpectrometerModule() { SlotIndex = 2, ModuleIndex = 0 };
            visInvRef2.SpectralRange = SpectralRange.NIR;
            visInvRef2.AddLink(frame, false);
            modules.BypassModule = visInvRef2;
          }
          break;
        case ModulesDescriptorType.NirOnlyInvertSlotWithInternalMaxRef:
          // Follows the same pattern as the case above, but both modules carry an UNKNOWN range.
          var nirInternalMaxRef = new Mcs600SpectrometerModule() { SlotIndex = 0, ModuleIndex = 0 };
          nirInternalMaxRef.SpectralRange = SpectralRange.UNKNOWN;
          nirInternalMaxRef.AddLink(frame, false);
          modules.SampleModule = nirInternalMaxRef;

          if (internalMaximumReferenceSupport)
            modules.BypassModule = nirInternalMaxRef;
          else
          {
            var nirRef2 = new Mcs600SpectrometerModule() { SlotIndex = 2, ModuleIndex = 0 };
            nirRef2.SpectralRange = SpectralRange.UNKNOWN;
            nirRef2.AddLink(frame, false);
            modules.BypassModule = nirRef2;
          }
          break;
        case ModulesDescriptorType.VisOnlyTB:
          // Four modules: slot 0 NIR for the sample wide-range part, slot 1 module 0 VIS for the
          // sample, slot 2 NIR for the bypass wide-range part, and slot 1 module 1 VIS for the
          // bypass. Slot 1 holds two modules that differ only by ModuleIndex.
          var smplVisT = new Mcs600SpectrometerModule() { SlotIndex = 0, ModuleIndex = 0 };
          smplVisT.SpectralRange = SpectralRange.NIR;
          smplVisT.AddLink(frame, false);
          modules.SampleNirPartModuleOfWideRange = smplVisT;

          var smplVis2 = new Mcs600SpectrometerModule() { SlotIndex = 1, ModuleIndex = 0 };
          smplVis2.SpectralRange = SpectralRange.VIS;
          smplVis2.AddLink(frame, false);
          modules.SampleModule = smplVis2;

          var smplNir3 = new Mcs600SpectrometerModule() { SlotIndex = 2, ModuleIndex = 0 };
          smplNir3.SpectralRange = SpectralRange.NIR;
          smplNir3.AddLink(frame, false);
          modules.BypassNirPartModuleOfWideRange = smplNir3;

          var smplVisRef = new Mcs600SpectrometerModule() { SlotIndex = 1, ModuleIndex = 1 };
          smplVisRef.SpectralRange = SpectralRange.VIS;
          smplVisRef.AddLink(frame, false);
          modules.BypassModule = smplVisRef;
          break;
        default:
          // Any other layout type yields null, so callers must check the result before use.
          return null;
      }
      return modules;
    }

    /// <summary>
    /// Links the new lamp to the given frame and hands ownership to the caller on success. If
    /// linking throws, the lamp is disposed so no half-linked component is left behind, and the
    /// original exception propagates with its stack trace.
    /// </summary>
    public static ISpectralContinuousLampControl CreateContinuousLamp(Mcs600SpectrometerFrame frame)
    {
      // Starting at null lets the catch tell the cases apart: if the constructor itself throws,
      // item stays null and nothing is disposed.
      ISpectralContinuousLampControl item = null;
      try
      {
        item = new Mcs600SpectrometerContinuousLamp();
        item.AddLink(frame,false);
        return item;
      }
      catch (Exception e)
      {
        if (item != null)
          item.Dispose();
        throw;
      }
    }

    /// <summary>
    /// The compile-time type of the frame argument picks this overload, so a Garmerio frame always
    /// gets a Garmerio lamp.
    /// </summary>
    public static ISpectralContinuousLampControl CreateContinuousLamp(GarmerioSpectrometerFrame frame)
    {
      ISpectralContinuousLampControl item = null;
      try
      {
        item = new GarmerioSpectrometerContinuousLamp();
        item.AddLink(frame, false);
        return item;
      }
      catch (Exception e)
      {
        if (item != null)
          item.Dispose();
        throw;
      }
    }

    /// <summary>
    /// Follows the same build, link and dispose-on-failure steps as the continuous lamp, for a
    /// flash lamp.
    /// </summary>
    public static ISpectralFlashLampControl CreateFlashLamp(Mcs600SpectrometerFrame frame)
    {
      ISpectralFlashLampControl item = null;
      try
      {
        item = new Mcs600SpectrometerFlashLamp();
        item.AddLink(frame, false);
        return item;
      }
      catch (Exception e)
      {
        if (item != null)
          item.Dispose();
        throw;
      }
    }

    /// <summary>
    /// Follows the same steps for a multiplexer linked to an MCS600 frame.
    /// </summary>
    public static ISpectralMultiplexerControl CreateMultiplexer(Mcs600SpectrometerFrame frame)
    {
      ISpectralMultiplexerControl item = null;
      try
      {
        item = new Mcs600SpectrometerMultiplexer();
        item.AddLink(frame, false);
        return item;
      }
      catch (Exception e)
      {
        if (item != null)
          item.Dispose();
        throw;
      }
    }

    /// <summary>
    /// This multiplexer links to a digital input and a digital output channel instead of a frame,
    /// input first. If the output link throws after the input link succeeded, the item is still
    /// disposed.
    /// </summary>
    public static ISpectralMultiplexerControl CreateArmor(IDigitalInputChannel dI, IDigitalOutputChannel dO)
    {
      ISpectralMultiplexerControl item = null;
      try
      {
        item = new Armor();
        item.AddLink(dI, false);
        item.AddLink(dO, false);
        return item;
      }
      catch (Exception e)
      {
        if (item != null)
          item.Dispose();
        throw;
      }
    }

    /// <summary>
    /// The returned channel later reads its bits through the first frame it is linked to, so this
    /// frame must be the one that serves the digital input slot.
    /// </summary>
    public static IDigitalInputChannel CreateDigitalInputChannel(Mcs600SpectrometerFrame frame)
    {
      IDigitalInputChannel item = null;
      try
      {
        item = new Mcs600SpectrometerDigIn();
        item.AddLink(frame,false);
        return item;
      }
      catch (Exception e)
      {
        if (item != null)
          item.Dispose();
        throw;
      }
    }

    /// <summary>
    /// Builds and links a digital output channel to the frame, disposing it if linking throws.
    /// </summary>
    public static IDigitalOutputChannel CreateDigitalOutputChannel(Mcs600SpectrometerFrame frame)
    {
      IDigitalOutputChannel item = null;
      try
      {
        item = new Mcs600SpectrometerDigOut();
        item.AddLink(frame, false);
        return item;
      }
      catch (Exception e)
      {
        if (item != null)
          item.Dispose();
        throw;
      }
    }
  }
}
