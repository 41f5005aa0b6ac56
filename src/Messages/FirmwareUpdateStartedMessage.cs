/*
 * Carries no data; its type alone signals that a firmware update started.
 */
namespace Robotics.ConsumerProgramming.Messages;

public class FirmwareUpdateStartedMessage
{
    public FirmwareUpdateStartedMessage()
    {
    }
}
