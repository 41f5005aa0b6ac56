/*
 * Gives every derived demo model a battery preset to MaxCapacityLevel, with fixed life, current,
 * temperature and voltage values.
 */
using Robotics.DemoMower.Models;

namespace Robotics.ConsumerProgramming.DemoMower.Models
{
    public class MowerModelBase : MowerModel
    {
        /// <summary>
        /// Derived constructors run after this one, so they can override these battery defaults.
        /// </summary>
        public MowerModelBase()
        {
            // Initialize with some default values, to avoid null references.
            Battery = new BatteryModel
            {
                BatteryLevel = MaxCapacityLevel,
                Life = 100,
                Current = 2000,
                Temperature = 20,
                Voltage = 18200
            };
        }
    }
}
