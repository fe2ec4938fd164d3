/*
 * Base class for spectrometer devices built from measurement units. It resets the first spectral
 * unit, and it builds the device's property list by copying chosen properties of its units and
 * spectral modules as non-persisted entries. UpdateComposableProperties first fills in unspecified
 * channel types. It then keeps only properties that target this device or its descendants and runs
 * the Append helpers. Each helper adds entries through CreateNonpersistedAccessToExistentProperty,
 * removes the entries recorded in its dictionary from the previous pass, and then replaces that
 * dictionary. A static helper moves the spectrum sources and digital I/O channels of a single-beam
 * device onto a triple-beam device.
 */
using LibUsbDotNet;
using LibUsbDotNet.Main;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer.Avantes;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.CoronaPlus;
using CALREFEN.Driver.Spectrometer.DataGather;
using CALREFEN.Driver.Spectrometer.Dynamic;
using CALREFEN.Driver.Spectrometer.FoodTestLine;
using CALREFEN.Driver.Spectrometer.FoodTestLine.FL1201;
using CALREFEN.Driver.Spectrometer.FoodTestLine.FL2401;
using CALREFEN.Driver.Spectrometer.Oem;
using CALREFEN.Driver.Spectrometer.Ocean;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Spectrometer.Superposition;
using CALREFEN.Extensions;
using CALREFEN.Interface;
using CALREFEN.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CALREFEN.Driver.Spectrometer
{
  public abstract partial class SpectrometerDeviceBase : DeviceBase, ISpectrometerDevice
  {
    /// <summary>
    /// Read only by AppendMcsSlotProperties; while false, that method adds nothing, returns false
    /// and leaves _oldSlotModules as it was.
    /// </summary>
    protected bool _showSlotProperties;
    /// <summary>
    /// Volatile makes a write from one thread visible to readers on other threads without a lock,
    /// but it gives no atomic test-and-set.
    /// </summary>
    public volatile bool ConnectionResetStarted; //threadsafe flag
    private CancellationTokenSource _infoDiagnosticCaseRunCancellationTokenSource;
    private CancellationTokenSource _testDiagnosticCaseRunCancellationTokenSource;

    /// <summary>
    /// Returns null at this level; because the method is virtual, a subclass can supply a real
    /// device for the connection.
    /// </summary>
    public virtual IDevice CreateDevice(DeviceConnectionType connectionType, string connectionString, bool useAvailableConfigFromDevice)
    {
      return null;
    }

    public override void Built()
    {
      base.Built();
      // After deserialization, a name that still starts with the generic root name is replaced by
      // the first spectral unit's name; a name that was already changed is kept.
      if (Name.StartsWith(GenericRootName) && SpectralUnit != null)
        Name = SpectralUnit.Name; //Update Name after deserialization
      RefreshConfigurationProperties();
    }

    /// <summary>
    /// Resets only the measurement unit at index 0. A missing or disabled unit raises a
    /// ComposableException with a localized message instead of resetting.
    /// </summary>
    public override void Reset()
    {
      ISpectralMeasurementUnit su = GetSpectralUnit(0);
      if (su == null)
        throw new ComposableException(UniqueID, "Missing configured measurement unit".Localize(), Name);
      if (!su.IsEnabled)
        throw new ComposableException(UniqueID, "Configured measurement unit is not enabled".Localize(), Name);
      su.Reset();
    }

    protected override void InitializationComplete(bool result)
    {
      // Device-specific data is refreshed only on success, but the IsInitialized change is
      // reported in both cases, before the base completion runs.
      if (result)
        UpdateDeviceSpecificData();
      OnStatusValuePropertyChanged(result, "IsInitialized");
      base.InitializationComplete(result);
    }

    /// <summary>
    /// Both devices need a unit at index 0 whose first spectrum source has at least one continuous
    /// lamp; otherwise the indexing below throws. Every source of the single-beam unit is moved to
    /// the triple-beam unit, set to Transmission, and switched from the single-beam lamp to the
    /// triple-beam lamp.
    /// </summary>
    protected static void AddSpectrumSourcesAndDioChannelsFromSingleBeamToTripeBeamDevice(SpectrometerDeviceBase sB,
      SpectrometerDeviceBase tB)
    {
      ISpectralMeasurementUnit stb = tB.GetSpectralUnit(0);
      ISpectralMeasurementUnit ssb = sB.GetSpectralUnit(0);
      // A snapshot, so the loop works on a fixed list while links are rewired; the source
      // collection is cleared only at the end.
      ISpectrumSource[] sss = ssb.SpectrumSources.ToArray();
      IComposable slSource = ssb.SpectrumSources[0].ContinuousLamps[0];
      // Detaches the single-beam lamp from its parents so it no longer hangs in the old tree.
      slSource.ParentComponents.Clear();
      IComposable tlSource = stb.SpectrumSources[0].ContinuousLamps[0];
      ((ILampControl)stb.SpectrumSources[0].ContinuousLamps[0]).InitOpensMeasuringbeam = true;
      // Walking backwards and moving each added source to the top keeps the original order. With
      // sources A,B,C, C goes first to the top, then B above it, then A, giving A,B,C ahead of the
      // existing links.
      for (int i = sss.Length - 1; i >= 0; i--)
      {
        ISpectrumSource source = sss[i];
        source.ParentComponents.Clear();
        source.RemoveLink(slSource);
        source.AddLink(tlSource, false);
        source.SpectralType = SpectralMeasurementChannelType.Transmission; //All Spectrumsources measure transmission
        SimSpectrometerModule simModule = source.Module as SimSpectrometerModule;
        if (simModule != null)
        {
          // Swaps the simulated levels, so a module set to min 100 and max 60000 ends with min
          // 60000 and max 100.
          uint b = simModule.SimulatedMinLevel;
          simModule.SimulatedMinLevel = simModule.SimulatedMaxLevel;
          simModule.SimulatedMaxLevel = b;
        }
        stb.AddLink(source, false);
        while (stb.CanMoveLinkUp(source))
          stb.MoveLinkUp(source);
      }
      ssb.SpectrumSources.Clear();

      // Input and output channels are detached from their parents and linked to the triple-beam
      // device. Each source collection is cleared only after its loop ends, so it is not changed
      // while being enumerated.
      foreach (IDigitalInputChannel dic in sB.DigitalInputChannels)
      {
        dic.ParentComponents.Clear();
        tB.AddLink(dic, false);
      }
      sB.DigitalInputChannels.Clear();
      foreach (IDigitalOutputChannel doc in sB.DigitalOutputChannels)
      {
        doc.ParentComponents.Clear();
        tB.AddLink(doc, false);
      }
      sB.DigitalOutputChannels.Clear();
    }

    #region ISpectrometerDevice and IConnection members

    /// <summary>
    /// Null when MeasurementUnits is null or holds no spectral unit; most members below go through
    /// this property.
    /// </summary>
    public ISpectralMeasurementUnit SpectralUnit => MeasurementUnits?.OfType<ISpectralMeasurementUnit>().
      FirstOrDefault();

    public virtual ISpectrometerDevice ActiveProfileDevice => null;

    /// <summary>
    /// Returns the unit's profile name when it is not empty, else the device Name. Setting it
    /// without a spectral unit does nothing.
    /// </summary>
    public string DisplayName
    {
      get
      {
        if (!String.IsNullOrEmpty(SpectralUnit?.ProfileName))
          return SpectralUnit.ProfileName;
        return Name;
      }
      set
      {
        if (SpectralUnit != null)
          SpectralUnit.ProfileName = value;
      }
    }

    /// <summary>
    /// The getter reads only the first spectral unit, while the setter writes the value to every
    /// spectral unit.
    /// </summary>
    public bool IgnoreCertificateErrors
    {
      get { return SpectralUnit != null && SpectralUnit.IgnoreCertificateErrors; }
      set
      {
        foreach (ISpectralMeasurementUnit smu in MeasurementUnits.OfType<ISpectralMeasurementUnit>())
          smu.IgnoreCertificateErrors = value;
      }
    }

    /// <summary>
    /// Without a spectral unit, the getter reports true and the setter is ignored.
    /// </summary>
    public virtual bool CheckProfileCompatibility
    {
      get { return SpectralUnit == null || SpectralUnit.CheckProfileCompatibility; }
      set
      {
        if (SpectralUnit != null)
          SpectralUnit.CheckProfileCompatibility = value;
      }
    }

    public virtual bool IsCoronaPlusSpotDevice => false;

    public bool ListSubComponentsForDeviceInformation { get; set; }
    public virtual bool SupportsWaveTrace { get; set; }

    /// <summary>
    /// A fixed default of 2.0 that subclasses can override.
    /// </summary>
    public virtual double CheckWavelengthToleranceOrig => 2.0;
    #endregion

    #region Composables

    [Property("Name", "Name", "General", "Name_Description", "", SortOrder = 1)]
    public override string Name { get; set; }

    /// <summary>
    /// Not persisted, because the value lives on the spectral unit; an empty string is returned
    /// when there is none.
    /// </summary>
    [Property("Description", "Description", "General", "Description_Description", "", SortOrder = 2, IsPersisted = false)]
    public override string Description
    {
      get
      {
        if (SpectralUnit != null)
          return SpectralUnit.Description;
        return string.Empty;
      }
      set
      {
        if (SpectralUnit != null)
          SpectralUnit.Description = value;
      }
    }

    /// <summary>
    /// Sets the Spectral-Channel-Types for the sources using the Default-Spectral-Channel-Types of the Measurement-Units.
    /// Override this method for more speciffic functionalities.
    /// </summary>
    protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
    {
      // Must run first. The Append helpers skip sources of type Unspecified, so after this step
      // every source of a spectral unit takes part.
      InitSpectralMeasurementChannelTypeOfSpectrumSources();
      IComposable thisCompos = this;
      List<PropertyAttribute> r = new List<PropertyAttribute>();
      // Keeps only properties whose Target is a composable that is either this device or found
      // among its children by UniqueID. Entries whose target is not a composable are dropped.
      foreach (PropertyAttribute pa in base.UpdateComposableProperties(properties))
      {
        IComposable compos = pa.Target as IComposable;
        if (compos != null)
        {
          if (compos == this || thisCompos.SearchChildren(compos.UniqueID) != null)
            r.Add(pa);
        }
      }
      // The Append helpers leave out the unit prefix in display names for composables contained in
      // this list.
      List<IComposable> containedInAllUnits = IntersectionOfChildComposables();
      // All three helpers always run; any one of them reporting a change marks the device for
      // refresh.
      if (AppendCompensationProperties(r, containedInAllUnits))
        _refreshRequired = true;
      if (AppendCertificateProperties(r, containedInAllUnits))
        _refreshRequired = true;
      if (AppendOfrProperties(r, containedInAllUnits))
        _refreshRequired = true;
      return r;
    }

    /// <summary>
    /// For each spectral unit and each typed source with a module, exposes up to four module
    /// properties: compensation file, compensation on device, and directed-straylight file and
    /// on-device data. The last two are skipped for Bypass sources.
    /// </summary>
    protected bool AppendCompensationProperties(List<PropertyAttribute> properties,
      List<IComposable> containedInAllUnits)
    {
      if (MeasurementUnits == null)
        return false;
      bool result = false;
      Dictionary<ISpectralModule, List<PropertyAttribute>> newCompensations =
        new Dictionary<ISpectralModule, List<PropertyAttribute>>();
      for (int i = 0; i < MeasurementUnits.Count; i++)
      {
        ISpectralMeasurementUnit smu = MeasurementUnits[i] as ISpectralMeasurementUnit;
        if (smu == null)
          continue;
        IEnumerable<ISpectralModule> allModules = smu.GetAllChildComponents().OfType<ISpectralModule>();
        int j = 0;
        ISpectrumSource ss;
        // GetSpectrumSource returns null past the last source. The post-increment happens before
        // any continue, so skipped sources still advance j.
        while ((ss = GetSpectrumSource(j++, i)) != null)
        {
          SpectralMeasurementChannelType smct = ss.SpectralType;
          if (smct == SpectralMeasurementChannelType.Unspecified)
            continue;
          ISpectralModule module = ss.Module;
          if (module == null)
            continue;
          string unitPrefix = containedInAllUnits.Contains(module) ? string.Empty : smu.ProfileName + " ";
          // When a previous list exists this is the same list object, so entries removed here
          // survive the cleanup loop at the end. A fresh list is simply discarded.
          List<PropertyAttribute> oldPropList = _oldCompensations.ContainsKey(module)
            ? _oldCompensations[module]
            : new List<PropertyAttribute>();
          List<PropertyAttribute> newPropList = new List<PropertyAttribute>();
          SpectralRange type = module.SpectralRange;
          string srType = type == SpectralRange.UNKNOWN
            ? string.Empty
            : type.ToDescription();
          // The channel type appears in the display name only when the unit has more than one
          // module with this spectral range.
          string multipleModulesSrcSpTy = allModules.Count(x => x.SpectralRange == type) > 1
            ? smct.ToDescription()
            : "";
          string propName = "CompensationInfoFile";
          // This ID has no channel type, so a second source with the same module finds the name
          // already present and adds nothing, leaving one entry per module.
          string uniqueID = module.UniqueID + propName;
          string dispNam = $"{unitPrefix}{"Compensation".ToLocalizableText()} {multipleModulesSrcSpTy.ToLocalizableText()} {srType.ToLocalizableText()}";
          // Groups entries by unit, then by kind (1000/1500/2000/2500), channel and range. For
          // unit 1, channel value 2 and range value 3: 10000+1000+200+3 = 11203.
          uint sortOrder = (uint)(i * 10000 + 1000) + (uint)smct * 100 + (uint)type;
          if (CreateNonpersistedAccessToExistentProperty(false, properties, out PropertyAttribute newProp,
                propName, module,
                sortOrder,
                uniqueID, dispNam) && newProp != null)
          {
            oldPropList.Remove(newProp);
            newPropList.Add(newProp);
          }
          // Shown only when the module holds compensation data read from the device.
          if (module.CompensationInfoDataOnDevice.HasData())
          {
            propName = "CompensationInfoOnDevice";
            uniqueID = module.UniqueID + propName;
            dispNam =
              $"{unitPrefix}{"Compensation on device".ToLocalizableText()} {multipleModulesSrcSpTy.ToLocalizableText()} {srType.ToLocalizableText()}";
            sortOrder = (uint)(i * 10000 + 1500) + (uint)smct * 100 + (uint)type;
            if (CreateNonpersistedAccessToExistentProperty(false, properties, out newProp,
                  propName, module,
                  sortOrder,
                  uniqueID, dispNam) && newProp != null)
            {
              oldPropList.Remove(newProp);
              newPropList.Add(newProp);
            }
          }
          if (smct != SpectralMeasurementChannelType.Bypass)
          {
            propName = "CompensationMatrixFile";
            // Adding the channel type gives one straylight entry for each channel a module serves.
            uniqueID = module.UniqueID + propName + smct;
            dispNam =
              $"{unitPrefix}{"Directed straylight".ToLocalizableText()} {multipleModulesSrcSpTy.ToLocalizableText()} {srType.ToLocalizableText()}";
            sortOrder = (uint)(i * 10000 + 2000) + (uint)smct * 100 + (uint)type;
            if (CreateNonpersistedAccessToExistentProperty(false, properties, out newProp,
                  propName, module,
                  sortOrder,
                  uniqueID, dispNam) && newProp != null)
            {
              oldPropList.Remove(newProp);
              newPropList.Add(newProp);
            }
          }
          if (module.CompensationMatrixOnDevice.HasData() && smct != SpectralMeasurementChannelType.Bypass)
          {
            propName = "DirectedStraylightInfoOnDevice";
            uniqueID = module.UniqueID + propName + smct;
            dispNam =
              $"{unitPrefix}{"Directed straylight on device".ToLocalizableText()} {multipleModulesSrcSpTy.ToLocalizableText()} {srType.ToLocalizableText()}";
            sortOrder = (uint)(i * 10000 + 2500) + (uint)smct * 100 + (uint)type;
            if (CreateNonpersistedAccessToExistentProperty(false, properties, out newProp,
                  propName, module,
                  sortOrder,
                  uniqueID, dispNam) && newProp != null)
            {
              oldPropList.Remove(newProp);
              newPropList.Add(newProp);
            }
          }
          // Set for every source that gets this far, even when nothing new was added.
          result = true;
          if (newPropList.Count > 0 && !newCompensations.ContainsKey(module))
            newCompensations.Add(module, newPropList);
        }
      }
      //Remaining old properties have to be removed
      foreach (KeyValuePair<ISpectralModule, List<PropertyAttribute>> oldComps in _oldCompensations)
      {
        result = true;
        foreach (PropertyAttribute icp in oldComps.Value)
          properties.Remove(icp);
      }
      _oldCompensations = newCompensations;
      return result;
    }

    /// <summary>
    /// For each spectral unit, offers minimum, maximum and Rfb certificate properties. The first
    /// argument of each call hides the entry instead, removing it from the list.
    /// </summary>
    protected bool AppendCertificateProperties(List<PropertyAttribute> properties,
      List<IComposable> containedInAllDevices)
    {
      if (MeasurementUnits == null)
        return false;
      bool result = false;
      Dictionary<ISpectralMeasurementUnit, List<PropertyAttribute>> newCertificate =
        new Dictionary<ISpectralMeasurementUnit, List<PropertyAttribute>>();
      for (int i = 0; i < MeasurementUnits.Count; i++)
      {
        ISpectralMeasurementUnit smu = MeasurementUnits[i] as ISpectralMeasurementUnit;
        if (smu == null)
          continue;
        string profileMsg = containedInAllDevices.Contains(smu) ? string.Empty : $"{smu.ProfileName.ToLocalizableText()} ";
        IComposable srcMinMax = smu;
        IComposable srcRfbCertificate = smu as IReflectionMeasurementUnit as IComposable;
        // True only for an Ofr104 unit whose Type is Ofr155.
        bool isOFRMeasurmentHead = (smu as Ofr104MeasurementUnit)?.Type == OfrType.Ofr155;
        bool isStandardLight = (srcRfbCertificate == null || smu is IOfrA10) || isOFRMeasurmentHead;
        bool hasTransmissionInMeasuring = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Flat) > 0;
        bool hasTransmissionInReference = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Sample) > 0;
        bool hasReflectionInReference = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Bypass) > 0;
        bool hasReflectionInMeasuring = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Emission) > 0;
        // A reflection unit that gives no Flat results is also treated as standard light.
        if (!isStandardLight)
          isStandardLight = !hasTransmissionInMeasuring;
        {
          string propName = "MinimumCertificateData";
          string uniqueID = smu.UniqueID + propName;
          string dispNam = $"{profileMsg}{"Minimum certificate".ToLocalizableText()}";
          bool hideMin = smu.IsSingleBeamReflectionWithSwitchableMeasuringBeam();
          // & binds tighter than ||. The minimum is hidden for standard light, for a unit that
          // ignores the minimum reference and gives Bypass results, for a CoronaPlus spot device,
          // for a unit with both Sample and Flat results, or when hideMin holds.
          if (CreateNonpersistedAccessToExistentProperty(isStandardLight ||
              smu.IgnoresMinimumReferenceForNormalization &
              hasReflectionInReference ||
              IsCoronaPlusSpotDevice ||
              hasTransmissionInReference & hasTransmissionInMeasuring ||
              hideMin,
              properties, out PropertyAttribute newProp, propName, srcMinMax,
              (uint)(i * 100 + 100),
              uniqueID, dispNam))
            result = true;
          propName = "MaximumCertificateData";
          uniqueID = smu.UniqueID + propName;
          dispNam = $"{profileMsg}{(hasReflectionInMeasuring ? "Emission certificate" : (string)"Maximum certificate".ToLocalizableText())}";
          // Shown when the unit is not standard light, or when it gives Emission results; in that
          // case it is labelled as the emission certificate.
          if (CreateNonpersistedAccessToExistentProperty(isStandardLight && !hasReflectionInMeasuring, properties,
                out newProp, propName, srcMinMax,
                (uint)(i * 100 + 110),
                uniqueID, dispNam))
            result = true;

          propName = "RfbCertificateData";
          uniqueID = smu.UniqueID + propName;
          dispNam = $"{profileMsg}{"Rfb certificate".ToLocalizableText()}";
          // srcRfbCertificate is null for a non-reflection unit. Such a unit is always standard
          // light, so the hide branch runs and the null source is never read.
          if (CreateNonpersistedAccessToExistentProperty(isStandardLight, properties, out newProp, propName,
            srcRfbCertificate,
            (uint)(i * 100 + 120), uniqueID, dispNam))
            result = true;
        }
      }

      //Remaining old properties have to be removed
      foreach (KeyValuePair<ISpectralMeasurementUnit, List<PropertyAttribute>> oldComps in _oldCertificate)
      {
        result = true;
        foreach (PropertyAttribute icp in oldComps.Value)
          properties.Remove(icp);
      }
      _oldCertificate = newCertificate;
      return result;
    }

    /// <summary>
    /// Exposes, once per module, the first module property whose name is in slotPropertyNames,
    /// renamed with the module's UniqueID. It does nothing unless slot properties are switched on.
    /// </summary>
    protected bool AppendMcsSlotProperties(List<PropertyAttribute> properties, List<IComposable> containedInAllUnits,
      params string[] slotPropertyNames)
    {
      if (!_showSlotProperties)
        return false;
      if (MeasurementUnits == null)
        return false;
      bool result = false;
      Dictionary<ISpectralModule, PropertyAttribute> newSlotModules = new Dictionary<ISpectralModule, PropertyAttribute>();
      for (int i = 0; i < MeasurementUnits.Count; i++)
      {
        ISpectralMeasurementUnit smu = MeasurementUnits[i] as ISpectralMeasurementUnit;
        if (smu == null)
          continue;
        int j = 0;
        ISpectrumSource ss;
        while ((ss = GetSpectrumSource(j++, i)) != null)
        {
          SpectralMeasurementChannelType smct = ss.SpectralType;
          if (smct == SpectralMeasurementChannelType.Unspecified)
            continue;
          ISpectralModule module = ss.Module;
          if (module == null || newSlotModules.ContainsKey(module))
            continue;
          // Modules without a matching slot property are skipped, so passing no names adds
          // nothing.
          PropertyAttribute slotProp = module.ComposableProperties.FirstOrDefault(p => slotPropertyNames.Contains(p.Name));
          if (slotProp == null)
            continue;
          string propName = slotProp.Name;
          // Units under a ProfiledDevice are labelled by profile name, others by Name.
          string unitPrefix = containedInAllUnits.Contains(module) ? string.Empty : (smu.FindParentComponentsOfTypeRecursive<ProfiledDevice>().Any() ? smu.ProfileName + " " : smu.Name + " ");
          SpectralRange type = module.SpectralRange;
          string srType = type == SpectralRange.UNKNOWN
            ? string.Empty
            : type.ToDescription();
          string srcSpType = smct.ToDescription();
          string uniqueID = module.UniqueID + propName;
          string dispNam =
            $"{unitPrefix}{"Index".ToLocalizableText()} {srcSpType.ToLocalizableText()} {srType.ToLocalizableText()}";
          // j has already been incremented, so the first source sorts at 51, the second at 52, and
          // so on.
          if (CreateNonpersistedAccessToExistentProperty(false, properties, out PropertyAttribute newProp,
                propName, module,
                (uint)(50 + j), uniqueID,
                dispNam) && newProp != null)
          {
            // Keeps the recreated entry out of the removal loop below.
            _oldSlotModules.Remove(module);
            result = true;
            newSlotModules.Add(module, newProp);
          }
        }
      }
      //Remaining old properties have to be removed
      foreach (KeyValuePair<ISpectralModule, PropertyAttribute> keyValuePair in _oldSlotModules)
      {
        result = true;
        properties.Remove(keyValuePair.Value);
      }
      _oldSlotModules = newSlotModules;
      return result;
    }

    /// <summary>
    /// Handles only Ofr104 units. It adds swiveling white and black reference, blue LED and lamp
    /// index entries, sorted at i*100+9000 plus 0, 10, 20 and 21.
    /// </summary>
    protected bool AppendOfrProperties(List<PropertyAttribute> properties, List<IComposable> containedInAllUnits)
    {
      if (MeasurementUnits == null)
        return false;
      bool result = false;
      var newOfr = new Dictionary<ISpectralMeasurementUnit, List<PropertyAttribute>>();
      for (int i = 0; i < MeasurementUnits.Count; i++)
      {
        Ofr104MeasurementUnit smu = MeasurementUnits[i] as Ofr104MeasurementUnit;
        if (smu == null)
          continue;
        // The profile prefix is used only when the device has more than one measurement unit.
        string unitPrefix = (MeasurementUnits.Count > 1) ? smu.ProfileName + " " : string.Empty;
        IComposable src = smu;
        bool takesTransmissionMeasurement = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Flat) > 0;
        bool takesTransmissionReference = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Sample) > 0;
        {
          string propName = "HasSwivelingBlackReference";
          string uniqueID = smu.UniqueID + propName;
          string dispNam = $"{unitPrefix}{"Has Swiveling Black Reference".ToLocalizableText()}";
          // The black reference is hidden when the unit gives both Flat and Sample results, and
          // offered otherwise.
          if (CreateNonpersistedAccessToExistentProperty(takesTransmissionMeasurement & takesTransmissionReference, properties, out PropertyAttribute newProp, propName,
                src,
                (uint)(i * 100 + 9000 + 10),
                uniqueID, dispNam))
            result = true;

          propName = "HasSwivelingWhiteReference";
          uniqueID = smu.UniqueID + propName;
          dispNam = $"{unitPrefix}{"Has Swiveling White Reference".ToLocalizableText()}";
          if (CreateNonpersistedAccessToExistentProperty(false, properties, out newProp, propName, src,
                (uint)(i * 100 + 9000),
                uniqueID, dispNam))
            result = true;

          propName = "HasBlueLed";
          uniqueID = smu.UniqueID + propName;
          dispNam = $"{unitPrefix}{"Use blue LED".ToLocalizableText()}";
          if (CreateNonpersistedAccessToExistentProperty(false, properties, out newProp, propName, src,
                (uint)(i * 100 + 9000 + 20),
                uniqueID, dispNam))
            result = true;

          // Get Continuous Lamp of OFR
          var oiframp = GetContinousLamp(0, 0) as CenSpectrometerContinuousLampBase;
          // The lamp index is offered only when the lamp found is a
          // CenSpectrometerContinuousLampBase.
          if (oiframp != null)
          {
            propName = "index";
            uniqueID = oiframp.UniqueID + propName;
            dispNam = $"{unitPrefix}{"Index of lamp".ToLocalizableText()}";
            if (CreateNonpersistedAccessToExistentProperty(false, properties, out newProp, propName, oiframp,
                  (uint)(i * 100 + 9000 + 21),
                  uniqueID, dispNam))
              result = true;
          }
        }
      }

      //Remaining old properties have to be removed
      foreach (var oldCompsKv in _oldOfr)
      {
        result = true;
        foreach (var icp in oldCompsKv.Value)
          properties.Remove(icp);
      }
      _oldOfr = newOfr;
      return result;
    }

    /// <summary>
    /// Returns true only when the list changed. If delAll is false and no entry named destName
    /// exists, the source property is copied under that name. If delAll is true and such entries
    /// exist, all of them are removed. Any other case does nothing.
    /// </summary>
    protected static bool CreateNonpersistedAccessToExistentProperty(bool delAll,
      List<PropertyAttribute> properties, out PropertyAttribute addedProp,
      string srcName, IComposable src, uint sortOrder, string destName, string displayName)
    {
      bool ret = false;
      // A null destName falls back to the source property's name.
      destName = destName ?? srcName;
      // True when an entry with the target name is already present, despite the variable's name.
      bool modNeedsAdd = properties.Any(p => p.Name == destName);
      addedProp = null;
      if (!modNeedsAdd && !delAll)
      {
        PropertyAttribute srcProp = src.ComposableProperties.FirstOrDefault(p => p.Name == srcName);

        // If src has no property named srcName, nothing is added and false is returned.
        if (srcProp != null)
        {
          // A null displayName uses the localized display name of the source. A sortOrder of 0
          // keeps the source's sort order.
          PropertyAttribute newProp = new PropertyAttribute(destName, displayName ?? (string)srcProp.DisplayName.ToLocalizableText(), srcProp.Category,
            srcProp.Description, srcProp.DefaultValue, srcProp.MinValue,
            srcProp.MaxValue)
          {
            IsReadonly = srcProp.IsReadonly,
            AdjustedNumberOffset = srcProp.AdjustedNumberOffset,
            EditorType = srcProp.EditorType,
            FileExtensions = srcProp.FileExtensions,
            MayAffectOtherProperties = srcProp.MayAffectOtherProperties,
            SortOrder = (sortOrder > 0 ? sortOrder : srcProp.SortOrder),
            Target = srcProp.Target,
            IsVisible = true,
            IsPersisted = false,
            PropertyInfo = srcProp.PropertyInfo,
            AvailableValues = srcProp.AvailableValues
          };
          // An entry with the same target and PropertyInfo is replaced, so the underlying property
          // is not shown twice.
          var oldProp = properties.FirstOrDefault(p => (p.Target == srcProp.Target && p.PropertyInfo == srcProp.PropertyInfo));
          if (oldProp != null)
            properties.Remove(oldProp);
          properties.Add(newProp);
          addedProp = newProp;
          ret = true;
        }
      }
      else if (modNeedsAdd && delAll)
      {
        properties.RemoveAll(p => p.Name == destName);
        ret = true;
      }
      return ret;
    }

    /// <summary>
    /// Fills only sources still Unspecified: Flat for reflection units, Sample for the others.
    /// Types already set are not changed.
    /// </summary>
    protected void InitSpectralMeasurementChannelTypeOfSpectrumSources()
    {
      if (MeasurementUnits == null)
        return;
      for (int i = 0; i < MeasurementUnits.Count; i++)
      {
        ISpectralMeasurementUnit smu = MeasurementUnits[i] as ISpectralMeasurementUnit;
        if (smu == null)
          continue;
        if (smu.SpectrumSources == null)
          return;

        SpectralMeasurementChannelType defSmt = smu is IReflectionMeasurementUnit
          ? SpectralMeasurementChannelType.Flat
          : SpectralMeasurementChannelType.Sample;
        foreach (ISpectrumSource ss in smu.SpectrumSources)
        {
          if (ss.SpectralType == SpectralMeasurementChannelType.Unspecified)
            ss.SpectralType = defSmt;
        }
      }
    }

    #endregion
  }
}
