/*
 * Tests run simulated hardware components (a linear axis, a positioning channel with two axes, a
 * filter changer on a simulated serial interface, and DIO test equipment on a simulated
 * spectrometer frame) through Init, a command and a check of the state they reach. Where a test
 * calls DeInit, it does so in a finally block so the component is shut down even when an assertion
 * fails.
 */
using System;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Driver.Positioning;
using CALREFEN.Driver.Positioning.Simulation;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.TestEquipment;
using Xunit;

namespace Robotics.Tests
{
    public class DriverTests
    {
        [Fact]
        public void SimulatedAxis_ReferencedAndMovedReachesThePosition()
        {
            var axis = new SimulatedLinearAxis();
            Assert.True(axis.Init());
            try
            {
                // The axis is referenced before the move, and the test checks IsReferenced before
                // sending the move command.
                axis.Reference();
                Assert.True(axis.IsReferenced);

                axis.MoveToPosition(120);

                // The end position is checked within plus or minus PositionReachedWindow, not for
                // an exact match.
                Assert.InRange(axis.CurrentPosition, 120 - axis.PositionReachedWindow, 120 + axis.PositionReachedWindow);
            }
            finally
            {
                axis.DeInit();
            }
        }

        /// <summary>
        /// The positioning system runs one pattern on all its axes together: each axis drives to its
        /// own task of the move, and Execute returns once both have finished.
        /// </summary>
        [Fact]
        public void PositioningSystem_ExecutesThePatternOnEveryAxis()
        {
            var channel = new PositioningSystemChannel();
            var first = new SimulatedLinearAxis();
            var second = new SimulatedLinearAxis();
            ((IComposable)channel).AddLink(first, false);
            ((IComposable)channel).AddLink(second, false);
            Assert.True(channel.Init());
            try
            {
                // The move holds one task per axis, in the order the axes were linked: 50 goes to
                // the first axis and 80 to the second, as the assertions below check. The first
                // constructor argument is the end position that is checked.
                var move = new Move { Index = 0 };
                move.PositioningTasks.Add(new PositioningTask(50, 500, 1000));
                move.PositioningTasks.Add(new PositioningTask(80, 500, 1000));
                var pattern = new Pattern();
                pattern.Moves.Add(move);
                Assert.True(channel.SetPattern(pattern));

                // Execute runs the pattern. The positions are checked only after it returns.
                channel.Execute();

                Assert.InRange(first.CurrentPosition, 50 - first.PositionReachedWindow, 50 + first.PositionReachedWindow);
                Assert.InRange(second.CurrentPosition, 80 - second.PositionReachedWindow, 80 + second.PositionReachedWindow);
            }
            finally
            {
                channel.DeInit();
            }
        }

        /// <summary>
        /// Builds the controller with a usage for each of its two positions, linked to a simulated
        /// RS232 interface. Init is left to the caller, so a test can check whether Init succeeds
        /// or throws.
        /// </summary>
        private static TestEquipmentFilterChangerController CreateFilterChanger(FilterChangerUsage pos1, FilterChangerUsage pos2)
        {
            var controller = new TestEquipmentFilterChangerController { UsagePos1 = pos1, UsagePos2 = pos2 };
            ((IComposable)controller).AddLink(new FilterChangerRS232HardwareInterface { IsSimulated = true, SerialPort = "COM1" }, false);
            return controller;
        }

        [Fact]
        public void FilterChanger_OnSimulatedInterface_MovesToTheUsagePosition()
        {
            var controller = CreateFilterChanger(FilterChangerUsage.Open, FilterChangerUsage.Closed);
            Assert.True(controller.Init());

            // Closed was set as UsagePos2 and reads back as LastPosition 1. Open (UsagePos1) reads
            // back as 0. So LastPosition counts from zero.
            Assert.True(controller.MoveToPosition(FilterChangerUsage.Closed));
            Assert.Equal(1, controller.LastPosition);
            Assert.True(controller.MoveToPosition(FilterChangerUsage.Open));
            Assert.Equal(0, controller.LastPosition);
        }

        [Fact]
        public void FilterChanger_WithoutOpenPositionRefusesInit()
        {
            // Neither position is set to Open, and Init is expected to throw for that.
            var controller = CreateFilterChanger(FilterChangerUsage.Closed, FilterChangerUsage.Unspecified);

            Assert.ThrowsAny<Exception>(() => controller.Init());
        }

        /// <summary>
        /// The DIO test equipment over the simulated spectrometer frame: its output configuration
        /// drives bits 1 and 3 of the simulated digital output, and its input configuration reads
        /// them back through the simulated digital input that reuses the output's values.
        /// </summary>
        [Fact]
        public void DioTestEquipment_SetsSimulatedOutputAndReadsItBack()
        {
            var frame = new SimSpectrometerFrame();
            var output = new SimSpectrometerDigitalOutput { BitArrayLength = 8 };
            // UseValuesOfDigitalOut makes the input read the values of the output, which is how
            // the output state is read back.
            var input = new SimSpectrometerDigitalInput { BitArrayLength = 8, UseValuesOfDigitalOut = true };
            output.AddLink(frame);
            input.AddLink(frame);
            var dio = new TestEquipmentDioController();
            dio.AddLink(input);
            dio.AddLink(output);
            try
            {
                Assert.True(dio.Init());
                // Bit1 | Bit3 selects indices 1 and 3 of the 8-bit array, as the Read assertion
                // below confirms.
                dio.DigitalOutCfg.Values = WordBitMask.Bit1 | WordBitMask.Bit3;
                dio.DigitalInCfg.Values = WordBitMask.Bit1 | WordBitMask.Bit3;

                // Nothing has been set yet, so the input reads false.
                Assert.False(dio.DigitalInCfg.GetDigitalInput(input));
                dio.DigitalOutCfg.SetDigitalOut(true);
                Assert.Equal(new[] { false, true, false, true, false, false, false, false }, output.Read().Data.Value);
                Assert.True(dio.DigitalInCfg.GetDigitalInput(input));

                // Clearing the outputs makes the mirrored input read false again.
                dio.DigitalOutCfg.SetDigitalOut(false);
                Assert.False(dio.DigitalInCfg.GetDigitalInput(input));
            }
            finally
            {
                dio.DeInit();
            }
        }
    }
}
