/*
 * Answers every ILoginHandler call with success at once, contacting nothing and ignoring any node
 * passed in. The async variants hand back already-completed tasks holding true, so awaiting
 * callers continue without delay.
 */
using System.Threading.Tasks;
using TifBase.Linking;
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Mock;

public class LoginHandlerMock : ILoginHandler
{
    #region ILoginHandler implementation
    public bool LoginService()
    {
        return true;
    }

    public Task<bool> LoginServiceAsync()
    {
       return Task.FromResult(true);
    }

    public bool LoginAdvanced()
    {
        return true;
    }
    public Task<bool> LoginAdvancedAsync()
    {
        return Task.FromResult(true);
    }

    public bool LoginServiceOnNode(INode node)
    {
        return true;
    }

    public bool LoginAdvancedOnNode(INode node)
    {
        return true;
    }
    #endregion
}
