/*
 * Operating systems the settings can report: Windows or Mac.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum Platform
    {
        Windows,
        Mac
    }
}
