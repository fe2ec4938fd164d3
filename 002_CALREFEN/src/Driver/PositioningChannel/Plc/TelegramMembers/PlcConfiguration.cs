using System.Runtime.InteropServices;

namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers
{
    /// <summary>
    /// Basic configuration written to the controller after connecting: conveyor, trigger and bit
    /// inversion settings and the type of each axis slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PlcConfiguration
    {
        /// <summary>Number of axis slots the controller knows.</summary>
        public const int AxisCount = 3;

        public float ConveyorFeed;

        public int Accuracy;

        public byte TriggerRingMask;

        public ushort TriggerHoldTimeMs;

        [MarshalAs(UnmanagedType.I1)]
        public bool LoopPath;

        public byte OutputBitsFlipMask;

        public byte InputBitsFlipMask;

        public byte OutputBitsFlipMask2;

        public byte InputBitsFlipMask2;

        /// <summary>1 when the controller has a second digital I/O module; set by the controller.</summary>
        public short HasSecondaryDigitalIOMOdule;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = AxisCount)]
        public PlcPositioningDevice.PlcAxisType[] AxisTypes = new PlcPositioningDevice.PlcAxisType[AxisCount];
    }

    /// <summary>
    /// Target of one axis within a position telegram; action positions leave the ramps at 0,
    /// axis positions set the action fields to -1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PlcPositionValue
    {
        public int PositionValue;

        public float Acceleration;

        public float Deceleration;

        public float Velocity;

        public int ActionID;

        public float ActionParameter;

        public short MoveIndex;

        public short AxisPositionIndex;

        public short ActionPositionIndex;

        public short DurationMs;

        public int BeginPositionValue;

        public int EndPositionValue;
    }
}
