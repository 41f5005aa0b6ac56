using Robotics.ConsumerProgramming.DemoMower.Models;
using Robotics.ConsumerProgramming.DemoMower.Models.Belbevex;
using Robotics.ConsumerProgramming.DemoMower.Models.NotSupported;
using Robotics.ConsumerProgramming.Managers;
using Robotics.DemoMower;
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.DemoMower
{
    public class DemoMowerService
    {
        private readonly TifDeviceService _tifDeviceService;
        public DemoMowerService(TifDeviceService tifDeviceService)
        {
            _tifDeviceService = tifDeviceService;

            // is --useDemoMower parameter set?
            var commandLineArgs = Environment.GetCommandLineArgs();

            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                var nextArg = i + 1 < commandLineArgs.Length ? commandLineArgs[i + 1] : null;

                if (commandLineArgs[i] == "--useDemoMower" && nextArg != null && ModelMapper.TryMapModel(nextArg, out var mowerType))
                {
                    DemoMower = new Robotics.DemoMower.DemoMower(mowerType, null, null);
                    break;
                }

                if(commandLineArgs[i] == "--lowBatteryTest")
                {
                    DemoMower = new Robotics.DemoMower.DemoMower(new P005(), null, null);
                    DemoMower.MowerModel.Battery.BatteryLevel = Convert.ToByte(nextArg);
                    RunBatterySimulation();
                    break;
                }
            }
        }

        /// <summary>
        /// Demo mower instance. Might be null if demo mower is not available.
        /// </summary>
        public Robotics.DemoMower.DemoMower DemoMower { get; }

        /// <summary>
        /// Is demo mower available?
        /// </summary>
        public bool Available => DemoMower != null;

        /// <summary>
        /// Opens demo mower, loads all tif files and prepares all instances.
        /// When complete, returns Opened or error.
        /// </summary>
        public async Task<TifDeviceConnectionStatus> OpenDemoMowerAsync()
        {
            if (DemoMower == null)
            {
                throw new InvalidOperationException("Trying to call OpenDemoMowerAsync without a valid DemoMower");
            }
            await DemoMower.PreloadTifDefinitionsAsync();
            return await _tifDeviceService.OpenTifDeviceAsync(DemoMower.SerialIo);
        }

        /// <summary>
        /// Simulates a decreasing battery level over time by decreasing by 1 every 500ms.
        /// </summary>
        private void RunBatterySimulation()
        {
            Task.Run(async () =>
            {
                while (DemoMower.MowerModel.Battery.BatteryLevel > 45)
                {
                    DemoMower.MowerModel.Battery.BatteryLevel--;
                    Console.Write(DemoMower.MowerModel.Battery.BatteryLevel);
                    await Task.Delay(500);
                }
            });
        }
    }
}
