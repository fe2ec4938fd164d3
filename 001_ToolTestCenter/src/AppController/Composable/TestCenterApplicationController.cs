/*
 * Acts as the root controller of a test-center configuration. It links test-equipment controllers,
 * equipment, instance slots and performance monitors, and offers typed lists made by filtering the
 * linked test-equipment controllers by interface. Before subcomponent init it can force every
 * filter changer into simulation, based on a flag in the test manager. When configuration
 * properties are refreshed, it shows or hides SupportsMultipleInstances according to whether slots
 * exist. Most of the application-controller and diagnostic members throw NotSupportedException, so
 * callers must not rely on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Repository;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.TestEquipment;
using CALREFEN.Exceptions;
using CALREFEN.Interface;
using Tool.TestCenter.AppController.TestEquipment;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Process;
using ApplicationControllerException = CALREFEN.Toolkit.ApplicationControllerException;

namespace Tool.TestCenter.AppController.Composable
{
    [ComposableType(
        ComposableKind.Controller,
        "TestCenter Application Controller",
        "TestCenter Application Controller")]
    public class TestCenterApplicationController : ConfigurableBase,                                                                                 
        ITestCenterApplicationController
    {
        /// <summary>
        /// When the manager's FilterChangerMustBeSimulated flag is on, IsSimulated is set on each
        /// filter changer among the linked controllers; when it is off, nothing is changed.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            // If configured, all filter changers must be simulated
            if (TestCenterTestManager.Instance.FilterChangerMustBeSimulated)
            {
                FilterChangers.ForEach(x => { x.IsSimulated = true; });
            }
           
        }

        public override bool PostSubcomponentsInit()       
        {
            // There is no post-init work, so success is always reported.
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
           
        }

        #region configuration



        /// <summary>
        /// Defaults to TestCenterTestMode.Unknown until it is configured.
        /// </summary>
        [Property("TestMode", "TestCenter_TestMode", "General", "", TestCenterTestMode.Unknown)]
        public TestCenterTestMode TestMode { get; set; }

        /// <summary>
        /// Defaults to false; RefreshConfigurationProperties shows it only when slots exist.
        /// </summary>
        [Property("SupportsMultipleInstances", "TC_SupportsMultipleInstances", "General",
            "TC_SupportsMultipleInstances_Description", false)]
        public bool SupportsMultipleInstances { get; set; }

        /// <summary>
        /// A null or empty Slots collection counts as zero slots and hides the property, while two
        /// slots, for example, show it. The base refresh runs afterwards.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            // Multiple instances can only be configured if there are slots configured
            var hasSlots = (Slots?.Count ?? 0) > 0;
            ComposableBase.ShowConfigurationProperty(((IComposable)this).ComposableProperties, "SupportsMultipleInstances", hasSlots);

            return base.RefreshConfigurationProperties();
        }

        #endregion

        #region Reference or tracking parameters

        /// <summary>
        /// Defines if references with internal warnings are allowed.
        /// </summary>
        [Property(
            "AllowInternalRefWarnings",
            "TC_AllowInternalRefWarnings",
            "TC_RefMeasOptions",
            "TC_AllowInternalRefWarnings_Description",
            false)]
        public bool AllowInternalRefWarnings { get; set; }

        /// <summary>
        /// Defines if references with external warnings are allowed.
        /// </summary>
        [Property(
            "AllowExternalRefWarnings",
            "TC_AllowExternalRefWarnings",
            "TC_RefMeasOptions",
            "TC_AllowExternalRefWarnings_Description",
            false)]
        public bool AllowExternalRefWarnings { get; set; }

        /// <summary>
        /// defines if traceability measurement for internal references should be executed
        /// </summary>
        [Property(
            "TrackInternalRef",
            "TC_TrackInternalRef",
            "TC_RefMeasOptions",
            "TC_TrackInternalRef_Description",
            false)]
        public bool TrackInternalRef { get; set; }

        #endregion

        #region links

        [ComposableLink(ComposableKind.TestEquipment, 70, 0, 10)]
        public IComposableCollection<ITestEquipmentController> TestEquipmentControllers { get; set; }

        /// <summary>
        /// The new modifier hides the base member with the same name; Equipment below takes the
        /// first entry.
        /// </summary>
        [ComposableLink(ComposableKind.AccessComponent, 0, 0, 1)]
        public new IComposableCollection<IEquipment> Equipments { get; set; }

        /// <summary>
        /// The number of slots linked here decides whether SupportsMultipleInstances is shown.
        /// </summary>
        [ComposableLink(ComposableKind.Generic, new[] { "TcSlot" }, 10, 0, 9)]
        public IComposableCollection<TcInstanceSlot> Slots
        {
            get;
            set;
        }

        // Process Performance Monitor
        [ComposableLink(ComposableKind.Tool, 1000, 0, 1)]
        public virtual IComposableCollection<IProcessPerformanceMonitor> ProcessPerformanceMonitors
        {
            get;
            set;
        }



        #endregion

        /// <summary>
        /// Returns null when no equipment is linked.
        /// </summary>
        public IEquipment Equipment => Equipments.FirstOrDefault();

        public sealed override string GenericRootName => "TestCenter Application Controller";

        /// <summary>
        /// Passes through the static App.ApplicationInfo, so every instance reports the same value.
        /// </summary>
        public CALREFEN.Toolkit.Storage.ApplicationInfo ApplicationInfo => App.ApplicationInfo;

        #region ProcessControllers

        /// <summary>
        /// A plain property with no link attribute; nothing in this class assigns it.
        /// </summary>
        public IComposableCollection<CALREFEN.Toolkit.Process.IProcessController> ProcessControllers { get; set; }

        #endregion

        #region IApplicationController

        /// <summary>
        /// Each of these members throws whenever it is read.
        /// </summary>
        public string DisplayName => throw new NotSupportedException();

        public string SapNumber => throw new NotSupportedException();

        public string SystemId => throw new NotSupportedException();

        public string[] Tags => throw new NotSupportedException();

        public RendererKind Renderer => throw new NotSupportedException();

        public IConfigurationProvider ConfigurationProvider => throw new NotSupportedException();

        public IDirectoryRepository ApplicationRepository => throw new NotSupportedException();

        public IInformationProvider InformationProvider => throw new NotSupportedException();

        public IEventManager EventManager => throw new NotSupportedException();

        public CALREFEN.Toolkit.Control.IControlProvider ControlProvider => throw new NotSupportedException();

        #endregion
        #region IDiagnosticCaseProvider

        /// <summary>
        /// All diagnostic entry points below throw NotSupportedException.
        /// </summary>
        public DiagnosticCaseCollection GetSystemSummaryEntries()
        {
            throw new NotSupportedException();
        }

        public DiagnosticCaseCollection GetSystemSelfTestEntries()
        {
            throw new NotSupportedException();
        }

        public DiagnosticCase GetDiagnosticCase(Guid id)
        {
            throw new NotSupportedException();
        }

        public NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
        {
            throw new NotSupportedException();
        }

        public void RunDiagnosticCase(Guid id)
        {
            throw new NotSupportedException();
        }

        public void StopDiagnosticCase(Guid id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Error queries and resets are not supported either.
        /// </summary>
        public ApplicationControllerException GetLastError()
        {
            throw new NotSupportedException();
        }

        public void ResetError()
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Each read builds a new list from TestEquipmentControllers, so changes made to the
        /// returned list are not kept. A controller that implements several interfaces appears in
        /// each matching list.
        /// </summary>
        public IList<ITestEquipmentPowerConsumptionController> PowerConsumptionControllers =>
            TestEquipmentControllers.OfType<ITestEquipmentPowerConsumptionController>().ToList();

        public IList<ITestEquipmentPressureTestController> PressureTestControllers =>
            TestEquipmentControllers.OfType<ITestEquipmentPressureTestController>().ToList();
        public IList<ITestEquipmentRobotBraccioController> RobotBraccioControllers =>
            TestEquipmentControllers.OfType<ITestEquipmentRobotBraccioController>().ToList();

        public IList<ITestEquipmentDioController> DioControllers
            => TestEquipmentControllers.OfType<ITestEquipmentDioController>().ToList();

        public IList<ITestEquipmentLabelPrinter> LabelPrinters =>
            TestEquipmentControllers.OfType<ITestEquipmentLabelPrinter>().ToList();

        /// <summary>
        /// PreSubcomponentsInit uses this list to force filter changers into simulation.
        /// </summary>
        public IList<ITestEquipmentFilterChangerController> FilterChangers =>
            TestEquipmentControllers.OfType<ITestEquipmentFilterChangerController>().ToList();

        /// <summary>
        /// Created once per controller and never replaced.
        /// </summary>
        public TcFilterChangerManager FilterChangerManager { get; } = new TcFilterChangerManager();

    }
}
