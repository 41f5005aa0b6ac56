/*
 * Carries no data; its type alone is the signal an application update exists.
 */
namespace Robotics.ConsumerProgramming.Messages;

public class ApplicationUpdateAvailableMessage
{
    public ApplicationUpdateAvailableMessage()
    {
    }
}
