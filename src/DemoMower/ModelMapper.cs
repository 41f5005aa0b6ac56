/*
 * Maps a model identifier string to a new demo mower model instance and reports through the bool
 * whether it was recognized.
 */
using Robotics.ConsumerProgramming.DemoMower.Models;
using Robotics.ConsumerProgramming.DemoMower.Models.NotSupported;
using Robotics.DemoMower.Models;

namespace Robotics.ConsumerProgramming.DemoMower
{

    public static class ModelMapper
    {
        public static bool TryMapModel(string modelId, out MowerModelBase mowerModel)
        {
            mowerModel = modelId switch
            {
                "P005" => new Models.Belbevex.P005(),
                "P16" => new P16(), // Not supported model - robot will show not supported
                _ => null
            };
            // Matching is exact and case-sensitive, so "p005" maps to null and returns false.
            return mowerModel != null;
        }
    }
}
