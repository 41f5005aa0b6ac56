/*
 * Page shown when the internet connection is lost: it stops the shared internet tracking and polls
 * for a connection every three seconds on a background task. Once a connection returns, it
 * navigates back and resumes tracking. The loop is bound to a CancellationTokenSource that Dispose
 * cancels, so leaving the page ends the polling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Robotics.ConsumerProgramming.Managers;

namespace Robotics.ConsumerProgramming.Components.Pages;

[Route("/no-internet")]
public class NoInternetPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Cancelled by Dispose and replaced by each StartCheckInternetTask call.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    [Inject]
    private InternetAccessService InternetAccessService { get; set; } = null!;

    [Inject]
    private NavigationService NavigationService { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Tracking stays off while this page polls on its own and is restarted only once a
        // connection is found.
        InternetAccessService.StopTrackInternetConnection();

        StartCheckInternetTask();
    }

    public void Dispose()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
    }

    private void StartCheckInternetTask()
    {
        var previousSource = _cancellationTokenSource;
        // A live earlier loop is cancelled before a new source replaces it.
        if (previousSource != null && !previousSource.IsCancellationRequested)
        {
            previousSource.Cancel();
            previousSource.Dispose();
        }

        _cancellationTokenSource = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            var cancellationToken = _cancellationTokenSource.Token;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (await InternetAccessService.HasInternetConnection())
                    {
                        // Returns to the page open when the connection dropped, then restarts
                        // tracking, and break ends the loop without another wait.
                        NavigationService.NavigateBack();
                        InternetAccessService.StartTrackInternetConnection();
                        break;
                    }

                    // Cancelling during the 3000 ms wait throws TaskCanceledException, caught
                    // below; the loop condition then sees the cancellation and exits.
                    await Task.Delay(3000, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                }
            }
        });
    }

    /// <summary>
    /// Static markup only, since the page keeps no state that would change it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"header\"></div>\r\n\r\n");
        builder.AddMarkupContent(1, "<div class=\"info-div\"><span class=\"icon info-icon\" style=\"color:#0d6efd; font-size:8rem\">&#xe9f9;</span>\r\n    <h1>Lost connection to internet</h1>\r\n    <h3>Please re-establish connection to continue</h3></div>");
    }
}
