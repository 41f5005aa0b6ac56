/*
 * Defines a demo mower model with fixed system identity values and two firmware nodes, each given
 * an id, name, firmware label and version.
 */
using Robotics.DemoMower.Models;

namespace Robotics.ConsumerProgramming.DemoMower.Models.Belbevex
{
    public sealed class P005 : MowerModelBase
    {
        #region Construct class

        public P005()
        {
            UniqueName = "Belbevex - P005";
            System.SerialNumber = 777702904;
            System.DeviceType = 29;
            System.DeviceVariant = 4;


            // Assignment replaces any earlier node list rather than adding to it.
            Nodes = new List<NodeModel>
            {
                new(40, "Main", "40.12_Main-App-P005_73.2", NodeName.ST, default, new RoboticsVersion(20, 17)),
                new(51, "Wifi-BLE", "51.1_Wifi-BLE-App_73.2", NodeName.ST, default, new RoboticsVersion(20, 21)),
            };
        }

        #endregion Construct class
    }
}
