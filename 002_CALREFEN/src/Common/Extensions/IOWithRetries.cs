using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;
using System;
using System.Threading;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Retry wrappers for channel and device I/O; each logs every failure and rethrows the last
    /// exception after the final trial.
    /// </summary>
    public static class IOWithRetries
    {
        public static DigitalChannelData ReadWithRetries(this IDigitalInputChannel channel, uint trials = 3)
        {
            for (int trial = 0; trial < trials; trial++)
            {
                try
                {
                    return channel.Read();
                }
                catch (Exception ex)
                {
                    Logger.Error(
                            "ReadDigitalInputChannelWithRetries",
                            $"Error reading digital input channel {channel.Name} on {trial + 1}. trial:\r\n" +
                            ex.GetWellFormatedExceptionTree()
                        );

                    // Rethrows on the last trial; with trials 0 the loop never runs and the
                    // ArgumentException below is thrown.
                    if (trial == trials - 1) throw;
                    continue;
                }
            }
            throw new ArgumentException("The number of trials must be > 0!");
        }

        public static void WriteWithRetries(this IDigitalOutputChannel channel, DigitalArgument data, uint trials = 3)
        {
            for (int trial = 0; trial < trials; trial++)
            {
                try
                {
                    channel.Write(data);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Error(
                            "WriteDigitalOutputChannelWithRetries",
                            $"Error writing digital output channel {channel.Name} on {trial + 1}. trial:\r\n" +
                            ex.GetWellFormatedExceptionTree()
                        );

                    if (trial == trials - 1) throw;
                    continue;
                }
            }
            throw new ArgumentException("The number of trials must be > 0!");
        }

        public static NumericalChannelData ReadWithRetries(this INumericalInputChannel channel, uint trials = 3)
        {
            for (int trial = 0; trial < trials; trial++)
            {
                try
                {
                    return channel.Read();
                }
                catch (Exception ex)
                {
                    Logger.Error(
                            "ReadNumericalInputChannelWithRetries",
                            $"Error reading numerical input channel {channel.Name} on {trial + 1}. trial:\r\n" +
                            ex.GetWellFormatedExceptionTree()
                        );

                    if (trial == trials - 1) throw;
                    continue;
                }
            }
            throw new ArgumentException("The number of trials must be > 0!");
        }

        public static void WriteWithRetries(this INumericalOutputChannel channel, double data, uint trials = 3)
        {
            for (int trial = 0; trial < trials; trial++)
            {
                try
                {
                    channel.Write(data);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Error(
                            channel.Name,
                            $"Error writing numerical output channel {channel.Name} on {trial + 1}. trial:\r\n" +
                            ex.GetWellFormatedExceptionTree()
                        );

                    if (trial == trials - 1) throw;
                    continue;
                }
            }
            throw new ArgumentException("The number of trials must be > 0!");
        }

        /// <summary>
        /// Reads a IMeasurementUnit
        /// </summary>
        /// <param name="trials">The number of trials to read a unit.</param>
        /// <returns>ChannelScan which holds the read data</returns>
        public static ChannelScan ReadWithRetries(this IMeasurementUnit unit, uint trials = 3)
        {
            for (int trial = 0; trial < trials; trial++)
            {
                try
                {
                    return unit.Read();
                }
                catch (ProgrammableChannelException)
                {
                    throw; 
                }
                catch (Exception ex)
                {
                    Logger.Error(
                            unit.Name,
                            $"Error reading measurement unit {unit.Name} on {trial + 1}. trial:\r\n" +
                            ex.GetWellFormatedExceptionTree()
                        );

                    if (trial == trials - 1) throw;
                    continue;
                }
            }
            throw new ArgumentException("The number of trials must be > 0!");
        }

        /// <summary>
        /// Tries to read as many times as <see cref="trials"/> and if not able to read due to exception
        /// a reinitialization will be done to try to recover from faults.
        /// </summary>
        /// <remarks>
        /// The reinitialization is done by setting the same unitparameter again and calling reset and apply parameters.
        /// </remarks>
        /// <param name="instantlyReInitializeOnFault">Set this to true if you want an automatic recovery as soon as
        /// there is a fault</param>
        /// <param name="wasReInitialized">Set to true after a method call with this parameter set to true and there was an exception.
        /// Will be true even if the additional call after the re-initialization went through.</param>
        public static ChannelScan ReadWithRetries(this IMeasurementUnit measurementUnit, bool instantlyReInitializeOnFault, out bool wasReInitialized, uint trials = 3)
        {
            // Set before any read so the out parameter is assigned even if an exception escapes.
            wasReInitialized = false;

            // The reinitialization happens on a fault only when instantlyReInitializeOnFault is
            // set.
            for (int trial = 0; trial < trials; trial++)
            {
                try
                {
                    return measurementUnit.Read();
                }
                catch (ProgrammableChannelException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error(
                            measurementUnit.Name,
                            $"Error reading measurement unit {measurementUnit.Name} on {trial + 1}. trial:\r\n" +
                            ex.GetWellFormatedExceptionTree()
                        );

                    if (instantlyReInitializeOnFault)
                    try
                    {
                        // Marked before recovery starts, so it stays true even if the recovery
                        // itself fails.
                        wasReInitialized = true;
                        // Reads the current parameters before Reset so the same settings can be
                        // restored afterwards.
                        var param = measurementUnit.GetUnitParameter();
                        measurementUnit.Reset();
                        measurementUnit.SetUnitParameter(param);
                        measurementUnit.ApplyParameter();

                        // A successful read after reinitialization is returned, logging the
                        // original fault as a warning.
                        var result = measurementUnit.Read();

                        Logger.Warning(measurementUnit.Name, "An recoverable error occured while calling ReadUnit() for unit " + measurementUnit.Name + "! Exception was: " + ex.GetWellFormatedExceptionTree());
                        return result;
                    }
                    catch (Exception ex2)
                    {
                        Logger.Error(
                            measurementUnit.Name,
                            $"Error while trying to reinitialize measurement unit {measurementUnit.Name} on {trial + 1}. trial:\r\n" +
                            ex2.GetWellFormatedExceptionTree()
                        );
                    }

                    // A failed recovery falls through to the next normal trial; on the last trial
                    // the original read exception is rethrown.
                    if (trial == trials - 1) throw;
                    continue;
                }
            }
            throw new ArgumentException("The number of trials must be > 0!");
        }

        /// <summary>
        /// Tries to read as many times as <see cref="trials"/> and if not able to read due to exception
        /// a reinitialization will be done to try to recover from faults.
        /// </summary>
        /// <remarks>
        /// The reinitialization is done by setting the same unitparameter again and calling reset and apply parameters.
        /// </remarks>
        /// <param name="instantlyReInitializeOnFault">Set this to true if you want an automatic recovery as soon as
        /// there is a fault</param>
        public static ChannelScan ReadWithRetries(this IMeasurementUnit measurementUnit, bool instantlyReInitializeOnFault, uint trials = 3)
        {
            bool wasReInitialized = false;
            return ReadWithRetries(measurementUnit, instantlyReInitializeOnFault, out wasReInitialized, trials);
        }

        public static void RefreshWithRetries(this ILampControlStatus lamp, LampStatusRefreshMode lampStatusRefreshMode, uint trials = 3)
        {
            var lampName = "Unknown Lamp";
            if (lamp is IComposable comp) lampName = comp.Name;
            for (int trial = 0; trial < trials; trial++)
            {
                try
                {
                    lamp.Refresh(lampStatusRefreshMode);

                    // On the last trial the result is accepted as is, even if a state is still not
                    // valid.
                    if (trial + 1 >= trials)
                        return; // we skip the wait phase.
                    // A refresh with an invalid requested state counts as a failed trial and is
                    // retried after 50 ms.
                    if (lamp.ElectricCurrentState != LampElectricCurrentState.LampCurrentIsOK && lampStatusRefreshMode.HasFlag(LampStatusRefreshMode.ElectricCurrentState))
                    {   //We wait a few milliseconds to give the flash the chance to finish
                        Thread.Sleep(50);

                    }
                    else if (lamp.OutputVoltageState != LampOutputVoltageState.LampOutputVoltageIsOK && lampStatusRefreshMode.HasFlag(LampStatusRefreshMode.OutputVoltageState))
                    {   //We wait a few milliseconds to give the flash the chance to finish
                        Thread.Sleep(50);
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(
                            lampName,
                            $"Error refreshing lamp status for lamp {lampName} on {trial + 1}. trial:\r\n" +
                            ex.GetWellFormatedExceptionTree()
                        );

                    // No continue is needed since the loop body ends here.
                    if (trial == trials - 1) throw;
                }
            }
            throw new ArgumentException("The number of trials must be > 0!");
        }

        public static void RefreshWithRetries(this IModuleControlStatus module, ModuleStatusRefreshMode moduleStatusRefreshMode, uint trials = 3)
        {
            var moduleName = "Unknown Module";
            if (module is IComposable comp) moduleName = comp.Name;
            for (int trial = 0; trial < trials; trial++)
            {
                try
                {
                    module.Refresh(moduleStatusRefreshMode);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Error(
                            moduleName,
                            $"Error refreshing module status for lamp {moduleName} on {trial + 1}. trial:\r\n" +
                            ex.GetWellFormatedExceptionTree()
                        );

                    if (trial == trials - 1) throw;
                    continue;
                }
            }
            throw new ArgumentException("The number of trials must be > 0!");
        }
    }
}
