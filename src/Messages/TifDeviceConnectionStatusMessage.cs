/*
 * Carries a TifDeviceConnectionStatus fixed at construction; Status has no setter, so it never
 * changes.
 */
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Messages;

public class TifDeviceConnectionStatusMessage
{
    public TifDeviceConnectionStatusMessage(TifDeviceConnectionStatus status) => Status = status;

    public TifDeviceConnectionStatus Status { get; }
}
