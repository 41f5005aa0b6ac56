/*
 * Carries a battery level byte that only the constructor sets from outside.
 */
namespace Robotics.ConsumerProgramming.Messages;

public class LowBatteryMessage
{
    public LowBatteryMessage(byte batteryLevel)
    {
        BatteryLevel = batteryLevel;
    }

    public byte BatteryLevel { get; private set; }
}
