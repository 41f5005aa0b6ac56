/*
 * Wraps Blazor's NavigationManager with a stack of previously visited URIs so callers can step
 * back to them.
 */
using Microsoft.AspNetCore.Components;

namespace Robotics.ConsumerProgramming.Managers;

public class NavigationService : IDisposable
{
    private readonly NavigationManager _navigationManager;
    private readonly Stack<string> _navigationStack;


    public NavigationService(NavigationManager navigationManager)
    {
        _navigationManager = navigationManager ?? throw new ArgumentNullException(nameof(navigationManager));
        _navigationStack = new Stack<string>();
    }

    public void NavigateTo(string uri)
    {
        // Pushes the current URI and navigates, unless the stack is non-empty and the current URI
        // already ends with the target. With an empty stack the call always navigates.
        if (!_navigationStack.TryPeek(out var top) || !_navigationManager.Uri.EndsWith(uri))
        {
            _navigationStack.Push(_navigationManager.Uri);
            _navigationManager.NavigateTo(uri);
        }
    }

    public void NavigateBack()
    {
        if (_navigationStack.TryPop(out var previousUri))
        {
            _navigationManager.NavigateTo(previousUri);
        }
    }

    public void Dispose()
    {
        _navigationStack.Clear();
    }
}
