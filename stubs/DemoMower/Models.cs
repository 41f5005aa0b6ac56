// Stand-in for the maker's mower simulator Robotics.DemoMower (not served by any registry): the
// state of a simulated mower.
namespace Robotics.DemoMower.Models;

public enum NodeName
{
    ST
}

public record RoboticsVersion(int Major, int Minor);

public class NodeModel
{
    public NodeModel(int id, string name, string software, NodeName nodeName, uint serialNumber, RoboticsVersion hardwareVersion)
    {
        Id = id;
        Name = name;
        Software = software;
        NodeName = nodeName;
        SerialNumber = serialNumber;
        HardwareVersion = hardwareVersion;
    }

    public int Id { get; }

    public string Name { get; }

    /// <summary>Such as "40.12_Main-App-P005_73.2": node id and version, application, package version.</summary>
    public string Software { get; set; }

    public NodeName NodeName { get; }

    public uint SerialNumber { get; }

    public RoboticsVersion HardwareVersion { get; }
}

public class BatteryModel
{
    public byte BatteryLevel { get; set; }

    public int Life { get; set; }

    public int Current { get; set; }

    public int Temperature { get; set; }

    public int Voltage { get; set; }
}

public class SystemModel
{
    public uint SerialNumber { get; set; }

    public byte DeviceType { get; set; }

    public byte DeviceVariant { get; set; }

    public string? SecurityCode { get; set; }
}

public class MowerModel
{
    public string UniqueName { get; set; } = string.Empty;

    public byte MaxCapacityLevel { get; set; } = 100;

    public SystemModel System { get; } = new();

    public List<NodeModel> Nodes { get; set; } = new();

    public BatteryModel Battery { get; set; } = new();
}
