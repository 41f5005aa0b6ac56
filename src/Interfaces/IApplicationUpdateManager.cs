/*
 * Provides the version string the status bar shows, plus an asynchronous update check returning a
 * bool.
 */
namespace Robotics.ConsumerProgramming.Interfaces
{
    public interface IApplicationUpdateManager
    {
        string GetApplicationVersion();

        Task<bool> CheckForUpdate();
    }
}
