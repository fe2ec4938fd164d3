/*
 * Reads and writes a quality data store as an INI file whose sections have fixed header names,
 * numbered prefixes and a set of keys per section. Load parses the file and builds the store from
 * the header sections. It then fills the component, equipment and comment lists, takes the store's
 * serial number from the first component, and builds the test data tree. Save builds the same
 * sections from a store, optionally renames an existing file to a unique timestamped backup, then
 * writes the file. Test data section names use the underscore-separated numbers that the loader
 * splits apart, and operator strings round-trip through a case-insensitive mapping.
 */
using EvraFen.IniFile;
using EvraFen.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvraFen.QualityData.IniFileData
{
  /// <summary>
  /// Load creates instances through CreateProtocolFile; besides the inherited store properties they
  /// hold the two raw header strings declared below.
  /// </summary>
  public class QualityDataStoreIniFile : Data.QualityDataStore
  {
    #region Constants

    /// <summary>
    /// Written as the IniFileVersion key of the MetaData section on save; Load does not read it
    /// back.
    /// </summary>
    private const string IniFileVersion = "1";
    /// <summary>
    /// Section holding the QVID under its value key; Load throws without it, and Save writes it as
    /// the first section.
    /// </summary>
    private const string QvIdSectionName = "QVID";

    /// <summary>
    /// The date section is splitted between datetime and order and operator
    /// </summary>
    private const string DateSectionName = "header_1";
    /// <summary>
    /// Written as both the shortname and the operator of header_1; Load reads only the value key of
    /// that section, so these two strings do not affect loading.
    /// </summary>
    private const string DateSectionShortNameIdentifier = "Date";
    private const string DateSectionOperatorIdentifier = "Date";

    /// <summary>
    /// The time section is splitted between datetime and order and operator
    /// </summary>
    private const string TimeSectionName = "header_2";
    private const string TimeSectionShortNameIdentifier = "Time";
    private const string TimeSectionOperatorIdentifier = "Time";

    /// <summary>
    /// header_3 through header_11 each hold one field under the value key plus a shortname label on
    /// save; Load treats order, operator, computer, the versions, clear name and status as optional
    /// but requires configuration.
    /// </summary>
    private const string OrderSectionName = "header_3";
    private const string OrderSectionShortNameIdentifier = "Order";

    private const string OperatorSectionName = "header_4";
    private const string OperatorSectionShortNameIdentifier = "Operator";

    private const string ComputerSectionName = "header_5";
    private const string ComputerSectionShortNameIdentifier = "Computer";

    private const string DriverVersionSectionName = "header_6";
    private const string DriverVersionSectionShortNameIdentifier = "DriverVersion";

    private const string MacroVersionSectionName = "header_7";
    private const string MacroVersionSectionShortNameIdentifier = "MacroVersion";

    private const string SpecVersionSectionName = "header_8";
    private const string SpecVersionSectionShortNameIdentifier = "SpecVersion";

    /// <summary>
    /// header_9 is the header section with a second field: its name key carries the clear name
    /// description.
    /// </summary>
    private const string ClearNameSectionName = "header_9";
    private const string ClearNameSectionShortNameIdentifier = "ClearName";

    private const string ConfigurationSectionName = "header_10";
    private const string ConfigurationSectionShortNameIdentifier = "Configuration";

    /// <summary>
    /// Status is written upper-cased from the store's status enum and is read back only as the raw
    /// string StatusFromIniFile.
    /// </summary>
    private const string StatusSectionName = "header_11";
    private const string StatusSectionShortNameIdentifier = "Status";

    /// <summary>
    /// MetaData repeats most header fields in one section on save; on load only its ApplicationMode
    /// key is read.
    /// </summary>
    private const string MetaDataSectionName = "MetaData";

    private const string HardwareInfoSectionName = "HW_Info";
    
    /// <summary>
    /// Comment sections are numbered from one as comment_1, comment_2 and so on; Load matches any
    /// section name starting with this prefix.
    /// </summary>
    private const string CommentSectionNamePrefix = "comment_";
    private const string CommentSectionShortNameIdentifier = "User_comment";

    /// <summary>
    /// Component and equipment sections use the same numbering from one; on load their list order
    /// follows the order of sections in the parsed data.
    /// </summary>
    private const string ComponentSectionNamePrefix = "component_";

    private const string EquipmentSectionNamePrefix = "equipment_";

    /// <summary>
    /// Test data sections are named qvN_0 for test point N, qvN_R for a subsection label and
    /// qvN_R_S for one result with id R and sub id S; the loader tells them apart by the count of
    /// underscore-separated parts.
    /// </summary>
    private const string TestDataSectionNamePrefix = "qv";
    /// <summary>
    /// Value of the operator key written into every test point header section, in place of a
    /// comparison operator.
    /// </summary>
    private const string TestDataSectionOperatorIdentifier = "Header";

    /// <summary>
    /// Key names shared by all section kinds; value, shortname, name and param map to different
    /// properties depending on the section, as each Get and Insert method shows.
    /// </summary>
    private const string ValueKeyName = "value";
    private const string ShortNameKeyName = "shortname";
    private const string NameKeyName = "name";
    private const string OperatorKeyName = "operator";
    private const string ParamKeyName = "param";

    /// <summary>
    /// Limit keys are converted only for numeric comparison operators, as invariant-culture
    /// doubles.
    /// </summary>
    private const string NominalKeyName = "nominal";
    private const string NominalWarningMinKeyName = "minWarning";
    private const string NominalWarningMaxKeyName = "maxWarning";
    private const string NominalErrorMinKeyName = "minError";
    private const string NominalErrorMaxKeyName = "maxError";
    private const string UnitKeyName = "unit";
    private const string DecplKeyName = "decpl";
    private const string ResultTypeKeyName = "resulttype";
    private const string StatusKeyName = "status";

    /// <summary>
    /// These keys are read and written only for component sections.
    /// </summary>
    private const string ComponentHardwareRevisionKeyName = "HardwareRevision";
    private const string ComponentElectronicRevisionKeyName = "ElectronicRevision";
    private const string ComponentFirmwareVersionKeyName = "FirmwareVersion";

    // MetaData key names
    private const string MetaDataIniFileVersionKeyName = "IniFileVersion";
    /// <summary>
    /// Apart from ApplicationMode, these keys are written by Save but not read by Load.
    /// </summary>
    private const string MetaDataQvIdKeyName = "QvId";
    private const string MetaDataMaterialNumberKeyName = "MaterialNumber";
    private const string MetaDataSerialNumberKeyName = "SerialNumber";
    private const string MetaDataDateTimeKeyName = "DateTime";
    private const string MetaDataOrderKeyName = "Order";
    private const string MetaDataOperatorKeyName = "Operator";
    private const string MetaDataComputerKeyName = "Computer";
    private const string MetaDataDriverVersionKeyName = "DriverVersion";
    private const string MetaDataMacroVersionKeyName = "MacroVersion";
    private const string MetaDataSpecVersionKeyName = "SpecVersion";
    private const string MetaDataClearNameKeyName = "ClearName";
    private const string MetaDataClearNameDescriptionKeyName = "ClearNameDescription";
    private const string MetaDataConfigurationKeyName = "Configuration";
    private const string MetaDataApplicationModeKeyName = "ApplicationMode";
    private const string MetaDataStatusKeyName = "Status";

    #endregion Constants

    #region Public properties

    /// <summary>
    /// Set by Load from the QVID section's value key; Save writes the store's QvId property, not
    /// this one.
    /// </summary>
    public string QvIdFromIniFile { get; set; }
    /// <summary>
    /// Raw, unparsed text of the status header, or null when that section or its value key is
    /// absent.
    /// </summary>
    public string StatusFromIniFile { get; set; }

    #endregion Public properties

    #region Public methods

    /// <summary>
    /// Parses the file, then fills the store in a fixed order: header fields first, which throw
    /// QualityDataException on a missing QVID, date, time or configuration before any list is
    /// built. Components, equipments and comments follow, then the serial number, and the test data
    /// tree last.
    /// </summary>
    public static QualityDataStoreIniFile Load(string iniFile)
    {
      if (iniFile == null)
      {
        throw new ArgumentNullException(nameof(iniFile));
      }

      FileIniDataParser iniParser = new FileIniDataParser();
      IniData iniData = iniParser.LoadFile(iniFile);
      QualityDataStoreIniFile qualityDataStoreIniFile = CreateProtocolFile(iniData);
      qualityDataStoreIniFile.ComponentsList = GetComponents(iniData);
      qualityDataStoreIniFile.EquipmentsList = GetEquipments(iniData);
      qualityDataStoreIniFile.CommentsList = GetComments(iniData);
      // SerialNumber depends on ComponentsList, so this line must stay after the component
      // assignment; GetComponents always returns a list, so null results only when there are no
      // component sections.
      qualityDataStoreIniFile.SerialNumber = qualityDataStoreIniFile.ComponentsList != null && qualityDataStoreIniFile.ComponentsList.Count > 0
        ? qualityDataStoreIniFile.ComponentsList[0].SerialNumber
        : null;
      qualityDataStoreIniFile.TestDataList = GetTestResults(iniData);
      return qualityDataStoreIniFile;
    }

    /// <summary>
    /// Reads each header section's value key into a new store. QVID, date, time and configuration
    /// throw QualityDataException when the section or its value key is missing; every other field
    /// simply stays unset.
    /// </summary>
    private static QualityDataStoreIniFile CreateProtocolFile(IniData iniData)
    {
      QualityDataStoreIniFile newIniFile = new QualityDataStoreIniFile();

      // The QVID is kept as the raw string from the file and is not validated further.
      if (iniData.Sections.ContainsSection(QvIdSectionName) && iniData.Sections[QvIdSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.QvIdFromIniFile = iniData.Sections[QvIdSectionName][ValueKeyName];
      }
      else
      {
        throw new QualityDataException("QVID missing");
      }

      string dateValue;
      if (iniData.Sections.ContainsSection(DateSectionName) && iniData.Sections[DateSectionName].ContainsKey(ValueKeyName))
      {
        dateValue = iniData.Sections[DateSectionName][ValueKeyName];
      }
      else
      {
        throw new QualityDataException("Date missing");
      }

      string timeValue;
      if (iniData.Sections.ContainsSection(TimeSectionName) && iniData.Sections[TimeSectionName].ContainsKey(ValueKeyName))
      {
        timeValue = iniData.Sections[TimeSectionName][ValueKeyName];
      }
      else
      {
        throw new QualityDataException("Time missing");
      }

      // Date and time are joined with a space and parsed with the current culture. Save writes
      // them as zero-padded year-month-day and hour:minute:second, so whole seconds are the finest
      // precision that survives a round trip. Text the parser rejects throws FormatException
      // rather than QualityDataException.
      newIniFile.Date = DateTime.Parse($"{dateValue} {timeValue}");

      if (iniData.Sections.ContainsSection(OrderSectionName) && iniData.Sections[OrderSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.Order = iniData.Sections[OrderSectionName][ValueKeyName];
      }

      if (iniData.Sections.ContainsSection(OperatorSectionName) && iniData.Sections[OperatorSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.Operator = iniData.Sections[OperatorSectionName][ValueKeyName];
      }

      if (iniData.Sections.ContainsSection(ComputerSectionName) && iniData.Sections[ComputerSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.Computer = iniData.Sections[ComputerSectionName][ValueKeyName];
      }

      if (iniData.Sections.ContainsSection(DriverVersionSectionName) && iniData.Sections[DriverVersionSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.DriverVersion = iniData.Sections[DriverVersionSectionName][ValueKeyName];
      }

      if (iniData.Sections.ContainsSection(MacroVersionSectionName) && iniData.Sections[MacroVersionSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.MacroVersion = iniData.Sections[MacroVersionSectionName][ValueKeyName];
      }

      if (iniData.Sections.ContainsSection(SpecVersionSectionName) && iniData.Sections[SpecVersionSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.SpecVersion = iniData.Sections[SpecVersionSectionName][ValueKeyName];
      }

      // Both fields of the clear name section are optional on their own: value becomes ClearName
      // and name becomes ClearNameDescription.
      if (iniData.Sections.ContainsSection(ClearNameSectionName))
      {
        if (iniData.Sections[ClearNameSectionName].ContainsKey(ValueKeyName))
        {
          newIniFile.ClearName = iniData.Sections[ClearNameSectionName][ValueKeyName];
        }

        if (iniData.Sections[ClearNameSectionName].ContainsKey(NameKeyName))
        {
          newIniFile.ClearNameDescription = iniData.Sections[ClearNameSectionName][NameKeyName];
        }
      }

      // Configuration is required because the material number is derived from it just below.
      if (iniData.Sections.ContainsSection(ConfigurationSectionName) && iniData.Sections[ConfigurationSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.Configuration = iniData.Sections[ConfigurationSectionName][ValueKeyName];
      }
      else
      {
        throw new QualityDataException("Configuration missing");
      }

      // The material number is the configuration text up to the first underscore; for example
      // 4711_A_B gives 4711, and a configuration without underscores becomes the material number
      // as a whole.
      string[] partsOfConfiguration = newIniFile.Configuration.Split(new[] { '_' });
      if (partsOfConfiguration.Length == 0)
      {
        throw new QualityDataException("Can not extract material number for configuration '" + newIniFile.Configuration + "'");
      }

      newIniFile.MaterialNumber = partsOfConfiguration[0];

      // A configuration starting with an underscore, such as _A, leaves the first part empty and
      // is rejected here; so is an empty or blank configuration.
      if (string.IsNullOrWhiteSpace(newIniFile.MaterialNumber))
      {
        throw new QualityDataException("Empty material number found for configuration '" + newIniFile.Configuration + "'");
      }

      if (iniData.Sections.ContainsSection(StatusSectionName) && iniData.Sections[StatusSectionName].ContainsKey(ValueKeyName))
      {
        newIniFile.StatusFromIniFile = iniData.Sections[StatusSectionName][ValueKeyName];
      }

      // ApplicationMode is the only field read from the MetaData section, and it is optional.
      if (iniData.Sections.ContainsSection(MetaDataSectionName) && iniData.Sections[MetaDataSectionName].ContainsKey(MetaDataApplicationModeKeyName))
      {
        newIniFile.ApplicationMode = iniData.Sections[MetaDataSectionName][MetaDataApplicationModeKeyName];
      }

      return newIniFile;
    }

    /// <summary>
    /// Collects one comment per section whose name starts with comment_ and that has a value key,
    /// in parser order. A section without a value key, such as the placeholder Save writes for an
    /// empty list, is skipped, so that placeholder loads back as an empty list.
    /// </summary>
    private static List<ITestComment> GetComments(IniData iniData)
    {
      List<ITestComment> comments = new List<ITestComment>();
      foreach (SectionData section in iniData.Sections)
      {
        if (section.SectionName.StartsWith(CommentSectionNamePrefix) && iniData.Sections[section.SectionName].ContainsKey(ValueKeyName))
        {
          Data.TestComment comment = new Data.TestComment();

          if (iniData.Sections[section.SectionName].ContainsKey(ValueKeyName))
          {
            comment.Comment = iniData.Sections[section.SectionName][ValueKeyName];
          }

          comments.Add(comment);
        }
      }

      return comments;
    }

    /// <summary>
    /// Builds one component per section starting with component_, even when the section has no
    /// keys. The key name sets Name, shortname sets Identifier, param sets MaterialNumber and value
    /// sets SerialNumber; the three revision keys map by their own names. Absent keys leave the
    /// property unset.
    /// </summary>
    private static List<ITestComponent> GetComponents(IniData iniData)
    {
      List<ITestComponent> components = new List<ITestComponent>();
      foreach (SectionData section in iniData.Sections)
      {
        if (section.SectionName.StartsWith(ComponentSectionNamePrefix))
        {
          Data.TestComponent component = new Data.TestComponent();
          if (iniData.Sections[section.SectionName].ContainsKey(NameKeyName))
          {
            component.Name = iniData.Sections[section.SectionName][NameKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ShortNameKeyName))
          {
            component.Identifier = iniData.Sections[section.SectionName][ShortNameKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ParamKeyName))
          {
            component.MaterialNumber = iniData.Sections[section.SectionName][ParamKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ValueKeyName))
          {
            component.SerialNumber = iniData.Sections[section.SectionName][ValueKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ComponentHardwareRevisionKeyName))
          {
            component.HardwareRevision = iniData.Sections[section.SectionName][ComponentHardwareRevisionKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ComponentElectronicRevisionKeyName))
          {
            component.ElectronicRevision = iniData.Sections[section.SectionName][ComponentElectronicRevisionKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ComponentFirmwareVersionKeyName))
          {
            component.FirmwareVersion = iniData.Sections[section.SectionName][ComponentFirmwareVersionKeyName];
          }

          components.Add(component);
        }
      }

      return components;
    }

    /// <summary>
    /// Uses the same scheme as components: name sets EquipmentName, shortname sets Identifier,
    /// param sets EquipmentTypeNumber and value sets EquipmentIdentNumber.
    /// </summary>
    private static List<ITestEquipment> GetEquipments(IniData iniData)
    {
      List<ITestEquipment> equipments = new List<ITestEquipment>();
      foreach (SectionData section in iniData.Sections)
      {
        if (section.SectionName.StartsWith(EquipmentSectionNamePrefix))
        {
          Data.TestEquipment equipment = new Data.TestEquipment();
          if (iniData.Sections[section.SectionName].ContainsKey(NameKeyName))
          {
            equipment.EquipmentName = iniData.Sections[section.SectionName][NameKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ShortNameKeyName))
          {
            equipment.Identifier = iniData.Sections[section.SectionName][ShortNameKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ParamKeyName))
          {
            equipment.EquipmentTypeNumber = iniData.Sections[section.SectionName][ParamKeyName];
          }

          if (iniData.Sections[section.SectionName].ContainsKey(ValueKeyName))
          {
            equipment.EquipmentIdentNumber = iniData.Sections[section.SectionName][ValueKeyName];
          }

          equipments.Add(equipment);
        }
      }

      return equipments;
    }

    /// <summary>
    /// Builds the test data tree in three passes over all sections. The first pass must finish
    /// before the second, because each result looks up its parent by test point number and would
    /// miss parents whose section comes later in the file. The third pass sorts test points by
    /// number and each point's results by their Order value.
    /// </summary>
    private static List<ITestData> GetTestResults(IniData iniData)
    {
      TestDataIniList iniTestData = new TestDataIniList();

      // First add sections (Type 0... without register index)
      foreach (SectionData section in iniData.Sections)
      {
        // The text before the first underscore, minus the qv prefix, is the test point number.
        if (section.SectionName.StartsWith(TestDataSectionNamePrefix))
        {
          string[] partsOfSectionName = section.SectionName.Split(new[] { '_' });
          // Only two-part names ending in 0 are test point headers; for example qv12_0 gives test
          // point 12. A two-part name with another suffix, such as qv12_3, is a subsection label
          // and is read later by name.
          if (partsOfSectionName.Length == 2 && partsOfSectionName[1].Equals("0"))
          {
            // Convert.ToInt32 throws FormatException when the text after the prefix is not a whole
            // number, which aborts the load.
            int testPointIniSection = Convert.ToInt32(partsOfSectionName[0].Replace(TestDataSectionNamePrefix, string.Empty));

            TestDataIni testData = new TestDataIni();
            testData.IniSection = testPointIniSection;
            // The header's Identifier is the full section name, such as qv12_0; a shortname key in
            // this section is not read.
            testData.Identifier = section.SectionName;
            if (iniData.Sections[section.SectionName].ContainsKey(NameKeyName))
            {
              testData.Name = iniData.Sections[section.SectionName][NameKeyName];
            }

            iniTestData.Add(testData);
          }
        }
      }

      // Second we add the test results
      foreach (SectionData section in iniData.Sections)
      {
        if (section.SectionName.StartsWith(TestDataSectionNamePrefix))
        {
          string[] partsOfSectionName = section.SectionName.Split(new[] { '_' });
          // Three-part names are single results; for example qv12_3_1 is result id 3, sub id 1,
          // under test point 12.
          if (partsOfSectionName.Length == 3)
          {
            int testPointIniSection = Convert.ToInt32(partsOfSectionName[0].Replace(TestDataSectionNamePrefix, string.Empty));
            var parentTestData = iniTestData.GetSectionById(testPointIniSection);
            // Without a matching header, the result section is skipped: nothing is added and no
            // exception is raised.
            if (parentTestData != null)
            {
              // parentTestData might be null when an error occurs with a TestPoint
              int iniResultId = Convert.ToInt32(partsOfSectionName[1]);
              // Result id and sub id must be whole numbers, otherwise FormatException aborts the
              // load.
              int iniResultSubId = Convert.ToInt32(partsOfSectionName[2]);

              string iniSubSectionName = null;
              // Default identifier when the section has no shortname key: the prefix plus the
              // result id, so qv12_3_1 becomes qv3 and the test point number is not part of it.
              string identifier = $"{TestDataSectionNamePrefix}{iniResultId}";
              string name = null;
              string value = null;
              string nominal = null;
              string nominalWarningMin = null;
              string nominalWarningMax = null;
              string nominalErrorMin = null;
              string nominalErrorMax = null;
              string unit = null;
              // Without an operator key the result stays NotSpecified and is stored as text.
              ComparisonOperator comparisonOperator = ComparisonOperator.NotSpecified;
              string parameter = null;
              uint? decimalPlaces = null;

              if (iniData.Sections[section.SectionName].ContainsKey(ShortNameKeyName))
              {
                identifier = iniData.Sections[section.SectionName][ShortNameKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(NameKeyName))
              {
                name = iniData.Sections[section.SectionName][NameKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(ValueKeyName))
              {
                value = iniData.Sections[section.SectionName][ValueKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(NominalKeyName))
              {
                nominal = iniData.Sections[section.SectionName][NominalKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(NominalWarningMinKeyName))
              {
                nominalWarningMin = iniData.Sections[section.SectionName][NominalWarningMinKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(NominalWarningMaxKeyName))
              {
                nominalWarningMax = iniData.Sections[section.SectionName][NominalWarningMaxKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(NominalErrorMinKeyName))
              {
                nominalErrorMin = iniData.Sections[section.SectionName][NominalErrorMinKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(NominalErrorMaxKeyName))
              {
                nominalErrorMax = iniData.Sections[section.SectionName][NominalErrorMaxKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(UnitKeyName))
              {
                unit = iniData.Sections[section.SectionName][UnitKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(OperatorKeyName))
              {
                comparisonOperator = GetComparisonOperator(iniData.Sections[section.SectionName][OperatorKeyName]);
              }

              if (iniData.Sections[section.SectionName].ContainsKey(ParamKeyName))
              {
                parameter = iniData.Sections[section.SectionName][ParamKeyName];
              }

              if (iniData.Sections[section.SectionName].ContainsKey(DecplKeyName))
              {
                string decimalPlacesFromProtocol = iniData.Sections[section.SectionName][DecplKeyName];
                // A blank decpl value leaves DecimalPlaces null; a negative or non-numeric value
                // makes Convert.ToUInt32 throw.
                if (!string.IsNullOrWhiteSpace(decimalPlacesFromProtocol))
                {
                  decimalPlaces = Convert.ToUInt32(decimalPlacesFromProtocol);
                }
              }

              // The subsection label comes from the two-part section for the same point and result
              // id, such as qv12_3 for qv12_3_1, so results sharing an id share a label.
              string iniSubSectionKey = $"{TestDataSectionNamePrefix}{testPointIniSection}_{iniResultId}";
              if (iniData.Sections.ContainsSection(iniSubSectionKey) && iniData.Sections[iniSubSectionKey].ContainsKey(NameKeyName))
              {
                iniSubSectionName = iniData.Sections[iniSubSectionKey][NameKeyName];
              }

              ITestResultIni testResult;
              // The operator decides the result type. Text-like operators keep nominal and value
              // as strings; numeric ones convert nominal, both limit pairs and value to doubles.
              switch (comparisonOperator)
              {
                case ComparisonOperator.NotSpecified:
                case ComparisonOperator.Equal:
                case ComparisonOperator.String:
                case ComparisonOperator.MultipleString:
                case ComparisonOperator.Cert:
                case ComparisonOperator.Info:
                case ComparisonOperator.Tracking:
                  testResult = new StringTestResultIni
                  {
                    Nominal = nominal,
                    Value = value
                  };
                  break;
                case ComparisonOperator.Less:
                case ComparisonOperator.LessAbs:
                case ComparisonOperator.LessOrEqual:
                case ComparisonOperator.LessOrEqualAbs:
                case ComparisonOperator.Greater:
                case ComparisonOperator.GreaterAbs:
                case ComparisonOperator.GreaterOrEqual:
                case ComparisonOperator.GreaterOrEqualAbs:
                case ComparisonOperator.Range:
                  DoubleTestResultIni doubleTestResult = new DoubleTestResultIni();
                  testResult = doubleTestResult;
                  // Blank numeric fields stay unset instead of failing; non-blank ones are parsed
                  // with the invariant culture, so a dot is the decimal separator whatever the
                  // machine's locale.
                  if (!string.IsNullOrWhiteSpace(nominal))
                  {
                    doubleTestResult.Nominal = Convert.ToDouble(nominal, CultureInfo.InvariantCulture);
                  }

                  if (!string.IsNullOrWhiteSpace(nominalWarningMin))
                  {
                    doubleTestResult.NominalWarningMin = Convert.ToDouble(nominalWarningMin, CultureInfo.InvariantCulture);
                  }

                  if (!string.IsNullOrWhiteSpace(nominalWarningMax))
                  {
                    doubleTestResult.NominalWarningMax = Convert.ToDouble(nominalWarningMax, CultureInfo.InvariantCulture);
                  }

                  if (!string.IsNullOrWhiteSpace(nominalErrorMin))
                  {
                    doubleTestResult.NominalErrorMin = Convert.ToDouble(nominalErrorMin, CultureInfo.InvariantCulture);
                  }

                  if (!string.IsNullOrWhiteSpace(nominalErrorMax))
                  {
                    doubleTestResult.NominalErrorMax = Convert.ToDouble(nominalErrorMax, CultureInfo.InvariantCulture);
                  }

                  if (!string.IsNullOrWhiteSpace(value))
                  {
                    doubleTestResult.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                  }

                  break;
                // An operator value not listed above is rejected, so no result is built without a
                // known type.
                default:
                  throw new QualityDataException(string.Format("ComparisonOperator '{0}' not handled", comparisonOperator));
              }

              // These common fields are set after the type-specific object exists, whichever
              // branch built it.
              testResult.IniResultId = iniResultId;
              testResult.IniResultSubId = iniResultSubId;
              testResult.IniSubSection = iniSubSectionName;
              testResult.Identifier = identifier;
              testResult.Name = name;
              testResult.Unit = unit;
              testResult.ComparisonOperator = comparisonOperator;
              testResult.Parameter = parameter;
              testResult.DecimalPlaces = decimalPlaces;

              // Must run after ComparisonOperator is assigned above; otherwise that assignment
              // would overwrite the correction.
              UpdateImportedTestResult(testResult);

              // Results are appended in file order here; their final order is set in the third
              // pass.
              parentTestData.TestResultsList.Add(testResult);
            }
          }
        }
      }

      // Third we sort the test results by Order
      TestDataIniList toReturn = new TestDataIniList();

      // Test points are ordered by number, so qv2_0 comes before qv10_0 whatever the file order;
      // OrderBy is stable, so equal numbers keep their earlier order.
      foreach (TestDataIni testDataIni in iniTestData.OrderBy(s => s.IniSection))
      {
        // Each point's results are re-sorted by their Order property, and the old list is replaced
        // with a new sorted one.
        testDataIni.TestResultsList = testDataIni.TestResultsList.OrderBy(s => ((ITestResultIni)s).Order).ToList();
        toReturn.Add(testDataIni);
      }

      // The sorted points are copied into a plain list typed by the ITestData interface.
      List<ITestData> testDataList = new List<ITestData>();
      foreach (TestDataIni testDataIni in toReturn)
      {
        testDataList.Add(testDataIni);
      }

      return testDataList;
    }

    /// <summary>
    /// Adjusts one imported result after parsing: for the identifier HL-08.01, a missing operator
    /// becomes Equal. The result type chosen earlier is unchanged, because NotSpecified already
    /// builds the same string type as Equal. On a later save the operator is written as equals.
    /// </summary>
    private static void UpdateImportedTestResult(ITestResultIni result)
    {
      if (result.Identifier.Equals("HL-08.01"))
      {
        if (result.ComparisonOperator.Equals(ComparisonOperator.NotSpecified))
        {
          result.ComparisonOperator = ComparisonOperator.Equal;
        }
      }
    }
    
    /// <summary>
    /// Maps operator key text to the enum regardless of letter case, so Range written by Save reads
    /// back correctly. Blank or empty text means NotSpecified; any other unknown text throws, which
    /// aborts the whole Load.
    /// </summary>
    private static ComparisonOperator GetComparisonOperator(string value)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        return ComparisonOperator.NotSpecified;
      }

      switch (value.ToLower())
      {
        case "lt":
          return ComparisonOperator.Less;
        case "le":
          return ComparisonOperator.LessOrEqual;
        case "ge":
          return ComparisonOperator.GreaterOrEqual;
        case "gt":
          return ComparisonOperator.Greater;
        case "abslt":
          return ComparisonOperator.LessAbs;
        case "absle":
          return ComparisonOperator.LessOrEqualAbs;
        case "absge":
          return ComparisonOperator.GreaterOrEqualAbs;
        case "absgt":
          return ComparisonOperator.GreaterAbs;
        case "equals":
          return ComparisonOperator.Equal;
        case "range":
          return ComparisonOperator.Range;
        case "string":
          return ComparisonOperator.String;
        case "multiplestring":
          return ComparisonOperator.MultipleString;
        case "cert":
          return ComparisonOperator.Cert;
        case "info":
          return ComparisonOperator.Info;
        case "tracking":
          return ComparisonOperator.Tracking;
        default:
          throw new QualityDataException("Unknown comparison operator '" + value + "'");
      }
    }

    /// <summary>
    /// Builds the whole INI model in memory before touching the disk, so an exception while
    /// building sections leaves the existing file and any backup untouched. ComponentsList,
    /// EquipmentsList and TestDataList are enumerated directly and must not be null; CommentsList
    /// may be null.
    /// </summary>
    public static void Save(string fileName, IQualityDataStore qualityDataStore, bool createBackupFromIniFileWhileSaving = false)
    {
      if (fileName == null)
      {
        throw new ArgumentNullException(nameof(fileName));
      }

      if (qualityDataStore == null)
      {
        throw new ArgumentNullException(nameof(qualityDataStore));
      }

      // A fresh model is built, so sections or keys in an existing file that this class does not
      // write are not carried over.
      IniData iniData = new IniData();

      InsertMetaData(iniData.Sections, qualityDataStore);
      InsertComponents(iniData.Sections, qualityDataStore);
      InsertEquipments(iniData.Sections, qualityDataStore);
      InsertComments(iniData.Sections, qualityDataStore);
      InsertTestData(iniData.Sections, qualityDataStore);

      FileIniDataParser iniParser = new FileIniDataParser();

      // The backup is made by renaming, so the old file no longer exists at fileName when SaveFile
      // writes the new one.
      if (createBackupFromIniFileWhileSaving && System.IO.File.Exists(fileName))
      {
        // DateTime string is unique per millisecond. To prevent accidentially overwriting a newer instance:
        // write the backup copy to a name which doesn't already exist
        string backupFilename;
        do
        {
          // The backup name is the full file name followed by an underscore, a compact timestamp
          // and .bak, so the original extension stays inside the name.
          backupFilename = fileName + "_" + DateTimeUtility.GetCompactTimeStamp() + ".bak";
          if (System.IO.File.Exists(backupFilename))
          {
            // Wait until the system clock is advanced to not rename the same file twice
            System.Threading.Thread.Sleep(1);
          }
        }
        while (System.IO.File.Exists(backupFilename));
        System.IO.File.Move(fileName, backupFilename);
      }

      iniParser.SaveFile(fileName, iniData);
    }

    /// <summary>
    /// Writes QVID, header_1 to header_11 and MetaData from the store, in the layout
    /// CreateProtocolFile reads. Date and time are split across two sections with zero-padded
    /// fields; for example hour 9, minute 5, second 7 gives 09:05:07. MetaData's DateTime key holds
    /// both parts joined by a space.
    /// </summary>
    private static void InsertMetaData(SectionDataCollection sections, IQualityDataStore qualityDataStore)
    {
      // QVID holds only a value key, taken from QvId rather than QvIdFromIniFile.
      sections.AddSection(QvIdSectionName, new KeyData(ValueKeyName, qualityDataStore.QvId));
      DateTime date = qualityDataStore.Date;
      // The operator key here carries the label Date, not a comparison operator; test point
      // headers use the label Header the same way.
      sections.AddSection(DateSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, DateSectionShortNameIdentifier),
        new KeyData(OperatorKeyName, DateSectionOperatorIdentifier),
        new KeyData(ValueKeyName, string.Format("{0:D4}-{1:D2}-{2:D2}", date.Year, date.Month, date.Day))
      });

      sections.AddSection(TimeSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, TimeSectionShortNameIdentifier),
        new KeyData(OperatorKeyName, TimeSectionOperatorIdentifier),
        new KeyData(ValueKeyName, string.Format("{0:D2}:{1:D2}:{2:D2}", date.Hour, date.Minute, date.Second))
      });
      sections.AddSection(OrderSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, OrderSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.Order)
      });
      sections.AddSection(OperatorSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, OperatorSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.Operator)
      });
      sections.AddSection(ComputerSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, ComputerSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.Computer)
      });
      sections.AddSection(DriverVersionSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, DriverVersionSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.DriverVersion)
      });
      sections.AddSection(MacroVersionSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, MacroVersionSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.MacroVersion)
      });
      sections.AddSection(SpecVersionSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, SpecVersionSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.SpecVersion)
      });
      // The clear name is the header written with three keys, adding name for the description that
      // Load reads back into ClearNameDescription.
      sections.AddSection(ClearNameSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, ClearNameSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.ClearName),
        new KeyData(NameKeyName, qualityDataStore.ClearNameDescription),
      });
      sections.AddSection(ConfigurationSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, ConfigurationSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.Configuration)
      });
      // Status is the enum name upper-cased; Load keeps this string as StatusFromIniFile and does
      // not convert it back.
      sections.AddSection(StatusSectionName, new List<KeyData>
      {
        new KeyData(ShortNameKeyName, StatusSectionShortNameIdentifier),
        new KeyData(ValueKeyName, qualityDataStore.Status.ToString().ToUpper())
      });

      // Add instance meta data
      sections.AddSection(MetaDataSectionName, new List<KeyData>
      {
        new KeyData(MetaDataIniFileVersionKeyName, IniFileVersion),
        new KeyData(MetaDataQvIdKeyName, qualityDataStore.QvId),
        new KeyData(MetaDataMaterialNumberKeyName, qualityDataStore.MaterialNumber),
        new KeyData(MetaDataSerialNumberKeyName, qualityDataStore.SerialNumber),
        new KeyData(MetaDataDateTimeKeyName, string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second)),
        new KeyData(MetaDataOrderKeyName, qualityDataStore.Order),
        new KeyData(MetaDataOperatorKeyName, qualityDataStore.Operator),
        new KeyData(MetaDataComputerKeyName, qualityDataStore.Computer),
        new KeyData(MetaDataDriverVersionKeyName, qualityDataStore.DriverVersion),
        new KeyData(MetaDataMacroVersionKeyName, qualityDataStore.MacroVersion),
        new KeyData(MetaDataSpecVersionKeyName, qualityDataStore.SpecVersion),
        new KeyData(MetaDataClearNameKeyName, qualityDataStore.ClearName),
        new KeyData(MetaDataClearNameDescriptionKeyName, qualityDataStore.ClearNameDescription),
        new KeyData(MetaDataConfigurationKeyName, qualityDataStore.Configuration),
        new KeyData(MetaDataApplicationModeKeyName, qualityDataStore.ApplicationMode),
        new KeyData(MetaDataStatusKeyName, qualityDataStore.Status.ToString().ToUpper())
      });
    }

    /// <summary>
    /// Numbers comment sections from one. With a null or empty list it still writes comment_1 with
    /// only the shortname label and no value key, which GetComments skips on load.
    /// </summary>
    private static void InsertComments(SectionDataCollection sections, IQualityDataStore qualityDataStore)
    {
      if (qualityDataStore.CommentsList == null || qualityDataStore.CommentsList.Count == 0)
      {
        sections.AddSection(CommentSectionNamePrefix + "1", new KeyData(ShortNameKeyName, CommentSectionShortNameIdentifier));
        return;
      }

      int index = 1;
      foreach (ITestComment item in qualityDataStore.CommentsList)
      {
        sections.AddSection($"{CommentSectionNamePrefix}{index++}", new List<KeyData>
        {
          new KeyData(ShortNameKeyName, CommentSectionShortNameIdentifier),
          new KeyData(ValueKeyName, item.Comment)
        });
      }
    }

    /// <summary>
    /// Writes component_1, component_2 and so on in list order, with the same key mapping
    /// GetComponents reads; an empty list writes no component sections.
    /// </summary>
    private static void InsertComponents(SectionDataCollection sections, IQualityDataStore qualityDataStore)
    {
      int index = 1;
      foreach (ITestComponent item in qualityDataStore.ComponentsList)
      {
        sections.AddSection($"{ComponentSectionNamePrefix}{index++}", new List<KeyData>
        {
          new KeyData(ShortNameKeyName, item.Identifier),
          new KeyData(NameKeyName, item.Name),
          new KeyData(ParamKeyName, item.MaterialNumber),
          new KeyData(ValueKeyName, item.SerialNumber),
          new KeyData(ComponentHardwareRevisionKeyName, item.HardwareRevision),
          new KeyData(ComponentElectronicRevisionKeyName, item.ElectronicRevision),
          new KeyData(ComponentFirmwareVersionKeyName, item.FirmwareVersion)
        });
      }
    }

    /// <summary>
    /// Writes equipment_1, equipment_2 and so on in list order, with the same key mapping
    /// GetEquipments reads.
    /// </summary>
    private static void InsertEquipments(SectionDataCollection sections, IQualityDataStore qualityDataStore)
    {
      int index = 1;
      foreach (ITestEquipment item in qualityDataStore.EquipmentsList)
      {
        sections.AddSection($"{EquipmentSectionNamePrefix}{index++}", new List<KeyData>
        {
          new KeyData(ShortNameKeyName, item.Identifier),
          new KeyData(NameKeyName, item.EquipmentName),
          new KeyData(ParamKeyName, item.EquipmentTypeNumber),
          new KeyData(ValueKeyName, item.EquipmentIdentNumber)
        });
      }
    }

    /// <summary>
    /// Section names come from the objects' own ini numbers when they were built by Load, so a
    /// loaded file keeps its section names; other objects get running numbers by list position. For
    /// example, a TestDataIni with IniSection 12 holding a result with ids 3 and 1 writes qv12_0
    /// and qv12_3_1, while a second plain item writes qv2 with results qv2_1 and qv2_2.
    /// </summary>
    private static void InsertTestData(SectionDataCollection sections, IQualityDataStore qualityDataStore)
    {
      int testDataIndex = 1;

      foreach (ITestData testDataItem in qualityDataStore.TestDataList)
      {
        string testDataSectionName = $"{TestDataSectionNamePrefix}{testDataIndex}";
        // Only TestDataIni carries the IniSection number; any other ITestData keeps the
        // running-number name.
        TestDataIni testData = testDataItem as TestDataIni;
        if (testData != null)
        {
          testDataSectionName = $"{TestDataSectionNamePrefix}{testData.IniSection}_0";
        }

        // Header sections always carry operator Header and the test data status upper-cased; Load
        // reads only the name key of this section.
        sections.AddSection(testDataSectionName, new List<KeyData>
        {
          new KeyData(ShortNameKeyName, testDataItem.Identifier),
          new KeyData(NameKeyName, testDataItem.Name),
          new KeyData(OperatorKeyName, TestDataSectionOperatorIdentifier),
          new KeyData(StatusKeyName, testDataItem.Status.ToString().ToUpper())
        });

        // testPointIndex restarts at one for each test data item and names a result only when the
        // ini ids below do not apply.
        int testPointIndex = 1;
        foreach (ITestResult testPointItem in testDataItem.TestResultsList)
        {
          string testResultSectionName = $"{testDataSectionName}_{testPointIndex}";

          StringTestResultIni stringTestResult = testPointItem as StringTestResultIni;
          // Ini result ids are used only when both the result and its parent are ini types; a
          // StringTestResultIni under a plain test data item still gets the running name.
          if (stringTestResult != null && testData != null)
          {
            testResultSectionName = $"{TestDataSectionNamePrefix}{testData.IniSection}_{stringTestResult.IniResultId}_{stringTestResult.IniResultSubId}";
          }

          DoubleTestResultIni doubleTestResult = testPointItem as DoubleTestResultIni;
          if (doubleTestResult != null && testData != null)
          {
            testResultSectionName = $"{TestDataSectionNamePrefix}{testData.IniSection}_{doubleTestResult.IniResultId}_{doubleTestResult.IniResultSubId}";
          }

          sections.AddSection(testResultSectionName, new List<KeyData>
          {
            new KeyData(ShortNameKeyName, testPointItem.Identifier),
            new KeyData(NameKeyName, testPointItem.Name),
            new KeyData(ParamKeyName, testPointItem.Parameter),
            new KeyData(UnitKeyName, testPointItem.Unit),
            new KeyData(OperatorKeyName, GetOperatorString(testPointItem.ComparisonOperator)),
            new KeyData(DecplKeyName, testPointItem.DecimalPlaces.HasValue ? testPointItem.DecimalPlaces.Value.ToString() : null),
            new KeyData(NominalKeyName, testPointItem.UnformattedNominalValue),
            new KeyData(ValueKeyName, testPointItem.UnformattedValue),
            new KeyData(ResultTypeKeyName, testPointItem.ResultType),
            new KeyData(StatusKeyName, testPointItem.Status.ToString().ToUpper())
          });

          testPointIndex++;
        }

        testDataIndex++;
      }
    }
    
    /// <summary>
    /// Reverses GetComparisonOperator: comparison operators are written in lower case and text-like
    /// ones capitalised, which the lower-casing reader accepts. NotSpecified yields null rather
    /// than text, and an operator key with empty or blank text reads back as NotSpecified.
    /// </summary>
    private static string GetOperatorString(ComparisonOperator resultComparisonOperator)
    {
      switch (resultComparisonOperator)
      {
        case ComparisonOperator.NotSpecified:
          return null;
        case ComparisonOperator.Less:
          return "lt";
        case ComparisonOperator.LessOrEqual:
          return "le";
        case ComparisonOperator.GreaterOrEqual:
          return "ge";
        case ComparisonOperator.Greater:
          return "gt";
        case ComparisonOperator.LessAbs:
          return "abslt";
        case ComparisonOperator.LessOrEqualAbs:
          return "absle";
        case ComparisonOperator.GreaterOrEqualAbs:
          return "absge";
        case ComparisonOperator.GreaterAbs:
          return "absgt";
        case ComparisonOperator.Equal:
          return "equals";
        case ComparisonOperator.Range:
          return "Range";
        case ComparisonOperator.String:
          return "String";
        case ComparisonOperator.MultipleString:
          return "MultipleString";
        case ComparisonOperator.Cert:
          return "Cert";
        case ComparisonOperator.Info:
          return "Info";
        case ComparisonOperator.Tracking:
          return "Tracking";
        // An enum value not listed here stops the save with QualityDataException before the file
        // is written.
        default:
          throw new QualityDataException(string.Format("Unknown comparison operator '{0}'", resultComparisonOperator));
      }
    }

    #endregion Public methods
  }
}
