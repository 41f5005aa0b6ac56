namespace Robotics.ConsumerProgramming.Helpers
{
    public static class EnvironmentHelper
    {
        public static bool IsDebug()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

        public static string GetEnvironmentSuffix()
        {
            return string.Empty;
        }
    }
}
