using CALREFEN.Common;
using CALREFEN.Common.Utility;
using System;
using System.Linq;
using System.Windows;
using Tool.TestCenter.Core;

namespace Tool.TestCenter
{
    /// <summary>
    /// The Constant class holds information which is fixed within a program run.
    /// Also important could be names of generated local variables that are used within the different layers of the TestSpec.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// TestCenterFileExtension
        /// </summary>
        public const string TestCenterFileExtension = ".tcsf";

        #region Tasks

        /// <summary>
        /// The testcase name generic view model
        /// </summary>
        public const string GenericViewModel = nameof(GenericViewModel); //"GenericViewModel";

        /// <summary>
        /// The testcase name protocol check
        /// </summary>
        public const string ProtocolCheck = nameof(ProtocolCheck); //"ProtocolCheck";

        /// <summary>
        /// The testcase name pack label check
        /// </summary>
        public const string PackLabelCheckHl3000 = "PackLabelCheck_HL3000";

        /// <summary>
        /// The testcase name pack label print
        /// </summary>
        public const string PackLabelPrint = nameof(PackLabelPrint); // "PackLabelPrint";

        /// <summary>
        /// The testcase name environment health check cases
        /// </summary>
        public const string EnvironmentHealthCheckCases = nameof(EnvironmentHealthCheckCases); // "EnvironmentHealthCheckCases";

        /// <summary>
        /// The testcase name create equipment control.
        /// </summary>
        public const string CreateEquipmentControl = nameof(CreateEquipmentControl); // "CreateEquipmentControl";

        /// <summary>
        /// The test case select slot for multi-instance
        /// </summary>
        public const string SelectSlotForMultiInstance = nameof(SelectSlotForMultiInstance); // "SelectSlotForMultiInstance";

        /// <summary>
        /// Scan Personnel Number with manual input.
        /// Env: ID_TriggerScanPersonnelNumber
        /// </summary>
        public const string ScanPersonnelNumber = nameof(ScanPersonnelNumber); // "ScanPersonnelNumber";

        /// <summary>
        /// The test case prepare harware device
        /// </summary>
        public const string PrepareHwDevice = nameof(PrepareHwDevice); // "PrepareHwDevice";

        /// <summary>
        /// Find test cases and append to current
        /// </summary>
        public const string FindAndAppendTestCases = nameof(FindAndAppendTestCases); // "FindAndAppendTestCases";

        /// <summary>
        /// The test case name scan production order id
        /// </summary>
        public const string ScanProductionOrderId = nameof(ScanProductionOrderId); // "ScanProductionOrderId";

        /// <summary>
        /// The test case name scan material number id
        /// </summary>
        public const string ScanMaterialNumberId = nameof(ScanMaterialNumberId); //"ScanMaterialNumberId";

        /// <summary>
        /// The test case name scan type plate id
        /// </summary>
        public const string ScanTypePlateId = nameof(ScanTypePlateId); // "ScanTypePlateId";

        /// <summary>
        /// The test case name select test mode
        /// </summary>
        public const string SelectTestMode = nameof(SelectTestMode); // "SelectTestMode";

        /// <summary>
        /// The test case name check components
        /// </summary>
        public const string CheckComponents = nameof(CheckComponents); // "CheckComponents";

        /// <summary>
        /// The test case name check list
        /// </summary>
        public const string CheckList = nameof(CheckList); // "CheckList";

        /// <summary>
        /// The test case name equipment list
        /// </summary>
        public const string EquipmentList = nameof(EquipmentList); // "EquipmentList";

        /// <summary>
        /// The test case name check protocol progress
        /// </summary>
        public const string CheckProtocolProgress = nameof(CheckProtocolProgress); // "CheckProtocolProgress";

        /// <summary>
        /// The test case name test setup
        /// </summary>
        public const string TestSetup = nameof(TestSetup); // "TestSetup";
        #endregion


        #region System Type
        /// <summary>
        /// The single letters are used as they stand. Renaming them would change the strings they
        /// are compared against.
        /// </summary>
        public const string SystemTypeDefault = "Default";
        public const string SystemTypeM = "M";
        public const string SystemTypeC = "C";
        public const string SystemTypeL = "L";
        public const string SystemTypeO = "O";
        public const string SystemTypeP = "P";
        public const string SystemTypeS = "S";
        public const string SystemTypeD = "D";
        public const string SystemTypeA = "A";
        public const string SystemTypeE = "E";
        public const string SystemTypeF = "F";
        #endregion

        #region Passwords

        /// <summary>
        /// The password first part
        /// </summary>
        public const string ZipPwPart1 = "<ZIP_PW_PART1>"; //chamber

        /// <summary>
        /// The password second part for delivery test
        /// </summary>
        public const string ZipPwPart2 = "<ZIP_PW_PART2>"; //chamber

        /// <summary>
        /// The password second part for production/non-delivery test
        /// </summary>
        public const string ZipPwPart3 = "<ZIP_PW_PART3>"; //not chamber

        /// <summary>
        /// White certificate key
        /// </summary>
        public const string WhiteCertificateKey = "ID_MaxRef";

        /// <summary>
        /// Photometric standard key
        /// </summary>
        public const string PhotometricStandardKey = "qv8_id";
        #endregion

        #region Test block

        /// <summary>
        /// Test block name: DEL (delivery test)
        /// </summary>
        public const string TestBlockDelivery = "DEL";

        #endregion

        #region Test ID's

        /// <summary>
        /// Hardware Configuration
        /// Hardware Configuration is a test block that is used before each new test run since it configures the periphery and checks for
        /// correct testcenter operations environment. It is also used in several test specs configured as default first. (SKF-1327, SKFT-9)
        /// TC-Gen.01 Hardware Configuration
        /// </summary>
        public const string TcGen01ScanDevices = "TC-GEN.01";

        /// <summary>
        /// Profile Selection
        /// Profile Selection is the first and mandatory part of a test spec. (MLIMECT-1864)
        /// Tasks has been merged.
        /// TC-GEN.02 Profile Selection
        /// TC-GEN.03 Reference measurement
        /// </summary>
        public const string TcGen02SelectProfile = "TC-GEN.02";

        /// <summary>
        /// Reference Measurement
        /// Reference Measurement records reference data for the (further) test performing.
        /// TC-GEN.03 Reference measurement
        /// </summary>
        public const string TcGen03ReferenceMeasurement = "TC-GEN.03";

        /// <summary>
        /// Save configured factory configuration for all test cases
        /// Stores gathered data to protocol in TEST-GEN block after reference measurements are done (SKF-1687)
        /// TC-GEN.04 Save Device Configuration
        /// </summary>
        public const string TcGen04SaveDeviceConfig = "TC-GEN.04";

        /// <summary>
        /// TC-QV.08 is a final verification against a recent C762/C765/qV11 PhoStd and is always executed at the end of a (nominal) test spec.
        /// There can be several measurement results (compounds) and the profile Scanner/Printer/Default may vary.
        /// </summary>
        public const string TcQv08PhotometricVerification = "TC-QV.08";

        /// <summary>
        /// Old final verification executed at the end of a (nominal) test spec
        /// </summary>
        public const string TcQv08PhotometricVerification_old = "TC-QV.08_OLD";

        /// <summary>
        /// Summary test case
        /// </summary>
        public const string Summary = "TC-SUM.01";

        /// <summary>
        /// Generates the replacement file as PDF for devices without display (DEL)(Obsolete)
        /// </summary>
        public const string TcDelCertificate = "TC-DEL.05";

        /// <summary>
        /// Generates the replacement file as PDF for devices without display (GENERIC)
        /// </summary>
        public const string TcDelCertificateGeneric = "TC-DEL.06";

        /// <summary>
        /// Reset lamp counter
        /// </summary>
        public const string TcTest_ResetLampCounter = "ResetLampCounter";

        /// <summary>
        /// Save the factory default configruation
        /// </summary>
        public const string FactoryConfiguration = nameof(FactoryConfiguration);// "FactoryConfiguration";

        /// <summary>
        /// Save the current used device profile
        /// </summary>
        public const string DeviceProfile = nameof(DeviceProfile); // "DeviceProfile";

        /// <summary>
        /// Save all factory configuration and profiled data from device
        /// </summary>
        public const string DeviceDump = nameof(DeviceDump); // "DeviceDump";

        /// <summary>
        /// The protocol status ok passed
        /// </summary>
        public const string TestProtocolStatusOk = "OK";

        /// <summary>
        /// The protocol status failed
        /// </summary>
        public const string TestProtocolStatusFailed = "Failed";


        /// <summary>
        /// Test for the device which has been profiled
        /// </summary>
        public const string ProfiledDevice = nameof(ProfiledDevice);// "ProfiledDevice";

        ///<summary>
        /// Delta special char
        /// </summary>
        public const string ProtocolSpecialCharDelta = @"&#916;";

        /// <summary>
        /// Lambda
        /// </summary>
        public const string ProtocolSpecialCharLambda = @"&#955;";

        /// <summary>
        /// Sigma
        /// </summary>
        public const string ProtocolSpecialCharSigma = @"&#963;";

        #endregion

        /// <summary>
        /// The basic view model forward navigation delay
        /// </summary>
        public const int BasicViewModelForwardNavigationDelay = 1000;
    }
}
