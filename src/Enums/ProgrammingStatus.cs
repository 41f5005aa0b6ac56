/*
 * Firmware update states; each selects a screen on the update page.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum ProgrammingStatus
    {
        NotStarted,
        InProgress,
        Completed,
        Failed
    }
}
