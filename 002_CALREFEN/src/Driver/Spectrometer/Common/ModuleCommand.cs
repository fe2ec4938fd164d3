/*
 * Drives a spectral module through one measurement and decides whether two module commands can
 * share an action group. Init copies the module's range values and writable parameters into the
 * command, adding an OperationBehaviour parameter if the module has none. Do passes these settings
 * to the module on Preparing and then reads back the values the module holds. It starts the module
 * on Processing, and on Finished asks the module to build its result and polls until the module
 * reports Finished. IsContradictory compares integration time, average and parameters only for
 * dependent modules; it may align the module's read mode, or throw when the module demands
 * identical settings.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Common
{
    public class ModuleCommand : ActionCommandBase
    {
        public override bool IsInitialized
        {
            get
            {
                // Without a module, the command counts as not initialized.
                return Module?.IsInitialized ?? false;
            }
        }

        /// <summary>
        /// module to control
        /// </summary>
        public ISpectralModule Module { get; set; }

        /// <summary>
        /// Parameter set that is passed to PrepareMeasurement, compared in IsContradictory and
        /// checked by CheckParameter; Init refills it.
        /// </summary>
        public PropertyCollection CommandParameter { get; set; }

        /// <summary>
        ///  holds the current operation behaviour
        ///  -> contains information about which measurement type is active (reference, sample or dark measurement)
        /// </summary>
        public SpectralOperationBehavior OperationBehaviour { get; set; }

        /// <summary>
        /// Settigns for the flash lamp or continual lamp, defines streaming or single flash/continual mode
        /// </summary>
        public ReadMode ReadMode { get; set; }

        public uint StreamCycleCount { get; set; }

        public uint StreamCycleIntervalMs { get; set; }

        /// <summary>
        /// delay in ms on measurement after prepared measurements
        /// </summary>
        public uint MeasurementDelayMs { get; set; }

        /// <summary>
        /// holds the current type of measurement -> may be different from spectrum source !?
        /// </summary>
        public SpectralMeasurementChannelType SpectralType
        {
            get;
            set;
        }

        /// <summary>
        /// integration time to use for measurement with flash lamp
        /// </summary>
        public IntegrationTime IntegrationTimeMsWithRange
        {
            get;
            set;
        }

        public Average AverageWithRange { get; set; }

        /// <summary>
        /// list of all modules that occur inside actionGroup
        /// </summary>
        /// <remarks>
        /// allows modules to react on measurement of other modules
        /// </remarks>
        public IList<ISpectralModule> ListModulesInActionGroup { get; set; }

        public ModuleCommand()
        {
            this.CommandParameter = new PropertyCollection();
        }

        public override bool Init()
        {
            // Cleared before the null check, so a failed Init leaves no stale parameters from an
            // earlier module.
            CommandParameter.Clear();
            if (Module == null)
            {
                return false;
            }

            bool success = Module.Init();
            if (success)
            {
                // The command keeps clones of the module's range objects; Preparing writes only
                // their values back into the module's own objects.
                this.AverageWithRange = Module.AverageWithRange.Clone();
                this.IntegrationTimeMsWithRange = Module.IntegrationTimeMsWithRange.Clone();

                foreach (var para in Module.GetParameter(ParameterFilter.ChangeAllowed, ParameterAccessTypeFilter.ReadWrite))
                {
                    // The read-write filter is applied again per property, so only parameters not
                    // flagged read-only are kept.
                    if (!para.IsReadOnly)
                    {
                        this.CommandParameter.Add(para);
                    }
                }

                // Guarantees that SetOperationBehaviour finds this key; its value stays
                // "SampleMeasurementBehaviour" until SetOperationBehaviour changes it.
                if (!this.CommandParameter.Contains("OperationBehaviour"))
                {
                    var operationBehaviour = new Property("OperationBehaviour", typeof (string),
                        "SampleMeasurementBehaviour") { IsReadOnly = false };
                   this.CommandParameter.Add(operationBehaviour);
                }
            }

            return success;
        }

        public override ActionCommandState Do()
        {
            //resetAll
            if (this.DestinationActionCommandState == ActionCommandState.Resetting)
            {
                // Only reset uses CallerIdParent as well as CallerId.
                Module.ResetMeasurement(CallerId, CallerIdParent);
                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }
            else if (this.DestinationActionCommandState == ActionCommandState.Preparing)
            {
                //pass measurement settings
                this.Module.OperationBehavior = this.OperationBehaviour;
                this.Module.ReadMode = this.ReadMode;
                this.Module.StreamCycleCount = this.StreamCycleCount;
                this.Module.StreamCycleIntervalMs = this.StreamCycleIntervalMs;
                this.Module.MeasurementDelayMs = this.MeasurementDelayMs;
                this.Module.SpectralType = this.SpectralType;
                this.Module.IntegrationTimeMsWithRange.Value = this.IntegrationTimeMsWithRange.Value;
                this.Module.AverageWithRange.Value = this.AverageWithRange.Value;

                Module.PrepareMeasurement(CallerId, this.CommandParameter);

                //get response
                this.IntegrationTimeMsWithRange.Value = this.Module.IntegrationTimeMsWithRange.Value;
                this.AverageWithRange.Value = this.Module.AverageWithRange.Value;
                this.StreamCycleIntervalMs = this.Module.StreamCycleIntervalMs;
                // Handed over after PrepareMeasurement, so the module gets this command's list
                // only once preparation has run.
                this.Module.ListModulesInActionGroup = this.ListModulesInActionGroup;

                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }

            else if (this.DestinationActionCommandState == ActionCommandState.Processing)
            {
                Module.StartMeasurement(CallerId);
                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }

            else if (this.DestinationActionCommandState == ActionCommandState.Finished)
            {
                // Called on every poll until the module's runtime state for this caller is
                // Finished.
                Module.CheckMeasuringAndCreateResult(CallerId);

                if (Module.GetRuntimeState(CallerId) == SpectralModuleRuntimeState.Finished)
                {
                    this.CurrentActionCommandState = this.DestinationActionCommandState;
                }
            }
            else
            {
                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }

            return this.CurrentActionCommandState;
        }

        public override bool IsContradictory(IActionCommand cmd2Compare)
        {
            var moduleCommand = cmd2Compare as ModuleCommand;
            if (moduleCommand == null)
            {
                return false;
            }

            //modules are dependent
            if (Module.IsDependentFrom(moduleCommand.Module))
            {
                //equalize read mode
                Module.ReadMode = moduleCommand.ReadMode;

                //integration time different => reject if modul only supports equal values
                if (System.Math.Abs(this.IntegrationTimeMsWithRange.Value - moduleCommand.IntegrationTimeMsWithRange.Value) > 0.00001)
                {
                    // For such modules, differing values end Build with this exception instead of
                    // splitting the sources into separate groups.
                    if (Module.RequireIdenticalMeasParaForDependentModule)
                        throw new MeasurementRuntimeException(this.Module.UniqueID,
                                    $"Identical integration times required for all spectrum sources using this module ({this.IntegrationTimeMsWithRange.Value} != {moduleCommand.IntegrationTimeMsWithRange.Value})", Module.Name);
                    return true;
                }

                //average different => reject if modul only supports equal values
                if (!this.AverageWithRange.Value.Equals(moduleCommand.AverageWithRange.Value))
                {
                    if (Module.RequireIdenticalMeasParaForDependentModule)
                        throw new MeasurementRuntimeException(this.Module.UniqueID,
                                    "Identical averages required for all spectrum sources using this module", Module.Name);
                    return true;
                }

                // With equal integration time and average, the parameter collections decide.
                return !CommandParameter.Equals(moduleCommand.CommandParameter);
            }
            else
            {
                return false;
            }
        }

        public void SetOperationBehaviour(string behaviour)
        {
            // The indexer needs the "OperationBehaviour" entry, which a successful Init adds.
            this.CommandParameter["OperationBehaviour"].Value = behaviour;
        }

        public override void CheckParameter()
        {
            base.CheckParameter();
            // Validates the command's current parameter set against the module.
            Module.CheckParameter(this.CommandParameter);
        }
    }
}
