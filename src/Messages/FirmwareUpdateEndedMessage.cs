/*
 * Carries no data; its type alone signals that a firmware update ended.
 */
namespace Robotics.ConsumerProgramming.Messages;

public class FirmwareUpdateEndedMessage
{
    public FirmwareUpdateEndedMessage()
    {
    }
}
