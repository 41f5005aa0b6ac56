/*
 * Record of a mower's serial number, type and variant bytes, board type names, classic flag and
 * software package version; BoardTypes starts empty.
 */
using System.Collections.Generic;

namespace Robotics.ConsumerProgramming.Models;

public record MowerInfo
{
    public uint SerialNumber { get; set; }

    public byte DeviceType { get; set; }

    public byte DeviceVariant { get; set; }

    public List<string> BoardTypes { get; set; } = new();

    public bool IsClassic { get; set; }

    public string SoftwarePackageVersion { get; set; }
}
