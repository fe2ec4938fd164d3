/*
 * Declares control of a six-motor arm over a serial port. M1 to M6 hold per-motor values, and
 * Connect opens the port by name and baud rate. Each motion, gripper or disconnect call reports
 * its outcome as a bool. With no access modifier, the interface is internal.
 */
using System.IO.Ports;

namespace Tool.TestCenter.Core.Robot.Braccio
{

        interface RoboInterface
        {
            public int M1 { get; set; }
            public int M2 { get; set; }
            public int M3 { get; set; }
            public int M4 { get; set; }
            public int M5 { get; set; }
            public int M6 { get; set; }
            SerialPort Port { get; set; }
            bool GoToSafetyPosition();
            bool OpenGripper();
            bool CloseGripper();
            bool MoveToPosition(int m1, int m2, int m3, int m4, int m5, int m6);
            bool MoveMotor(string nameOfMotor, int position);
            bool Connect(string portName, int baudRate);
            bool Disconnect();
        }
}
