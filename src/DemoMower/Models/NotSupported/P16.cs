/*
 * Defines a demo mower model in the not-supported namespace, with a fixed system identity and
 * seven firmware nodes.
 */
using Robotics.DemoMower.Models;

namespace Robotics.ConsumerProgramming.DemoMower.Models.NotSupported
{
    public class P16 : MowerModelBase
    {
        public P16()
        {
            UniqueName = "Not Supported - P16";
            // This is the same serial number as P005, so only the device type and variant differ
            // between the two.
            System.SerialNumber = 777702904;
            System.DeviceType = 28;
            System.DeviceVariant = 1;
            
            // Node id 43 appears twice, told apart only by the names LoopReceiver_F and
            // LoopReceiver_R, so the id alone does not pick out one entry.
            Nodes = new List<NodeModel>
            {
                new(40, "Main", "40.3_Main-App-P16_68.3", NodeName.ST, default, new RoboticsVersion(27,07)),
                new(37, "BLEPeripheral", "37.3_BLE-App-Peripheral_54.1", NodeName.ST, default, new RoboticsVersion(27,04)),
                new(36, "ComBoard", "36.4_Com-App_54.1", NodeName.ST, default, new RoboticsVersion(24,04)),
                new(43, "LoopReceiver_F", "43.1_LoopReceiver-App_54.2", NodeName.ST, default, new RoboticsVersion(26,02)),
                new(43, "LoopReceiver_R", "43.1_LoopReceiver-App_54.2", NodeName.ST, default, new RoboticsVersion(26,06)),
                new(39, "MotorControl", "39.3_MotorControl-App_54.2", NodeName.ST, default, new RoboticsVersion(29,01)),
                new(32, "HMI", "32.17_HMI-App-P16_54.3", NodeName.ST, default, new RoboticsVersion(27,04))
            };
        }
    }
}
