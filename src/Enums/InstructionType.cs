/*
 * Picks connection or disconnect instructions; its name appears as an instruction route segment.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum InstructionType
    {
        Connection,
        Disconnect
    }
}
