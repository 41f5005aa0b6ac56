/*
 * Lists the three brands the program distinguishes between.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum Brand
    {
        Belbevex,
        DordeRen,
        Meltedor
    }
}
