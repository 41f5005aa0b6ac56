/*
 * Carries no data; its type alone signals that the device may be disconnected.
 */
namespace Robotics.ConsumerProgramming.Messages;

public class ReadyToDisconnectDeviceMessage
{
    public ReadyToDisconnectDeviceMessage()
    {
    }
}
