/*
 * Tells the user that a newer application version exists, lets them download it, and then asks
 * them to close the application and install it. Two flags drive the rendering. While IsDownloading
 * is set, a spinner is shown. Once InstallationDownloaded is set, the completion message and a
 * Close button appear. Otherwise the Download prompt is shown. DownloadInstallation sets the flags
 * around the awaited MacUpdateManager call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Managers.Mac;

namespace Robotics.ConsumerProgramming.Components.Mac
{
    [Route("/mac-update-available")]
    public class MacUpdateApplicationPage : ComponentBase
    {
        [Inject] private MacUpdateManager UpdateManager { get; set; }

        private bool _installationDownloaded = false;

        private bool InstallationDownloaded
        {
            get => _installationDownloaded;
            set
            {
                _installationDownloaded = value;
                // Every set schedules a re-render through the dispatcher, even when the value is
                // unchanged.
                _ = this.InvokeAsync(StateHasChanged);
            }
        }

        private bool _isDownloading = false;

        private bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                _isDownloading = value;
                _ = this.InvokeAsync(StateHasChanged);
            }

        }
        /// <summary>
        /// IsDownloading is raised before the await, so the spinner shows during the download. The
        /// bool that DownloadUpdateFileAsync returns becomes InstallationDownloaded, so a false
        /// result returns the page to the Download prompt once IsDownloading is cleared.
        /// </summary>
        private async void DownloadInstallation()
        {
            this.IsDownloading = true;
            this.InstallationDownloaded = await this.UpdateManager.DownloadUpdateFileAsync();
            this.IsDownloading = false;
        }

        private void CloseApplication()
        {
            // Environment.Exit ends the whole process at once with exit code 0.
            Environment.Exit(0);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"header\"></div>\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "info-div");

            // IsDownloading is checked first, so the spinner wins even if InstallationDownloaded
            // is still true from an earlier download.
            if (this.IsDownloading)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "height:401.59px; display:flex; flex-direction:column; justify-content: center");
                builder.OpenComponent<SpinnerComponent>(5);
                builder.CloseComponent();
                builder.AddMarkupContent(6, "\r\n            ");
                builder.AddMarkupContent(7, "<h3>Downloading...</h3>");
                builder.CloseElement();
            }
            else if (this.InstallationDownloaded)
            {
                builder.AddMarkupContent(8, "<span class=\"icon info-icon\" style=\"color:#198754; font-size:8rem\">&#xe930;</span>\r\n            ");
                builder.AddMarkupContent(9, "<h1>Robotics Mower Upgrade.pkg has been downloaded to your Downloads folder</h1>\r\n            ");
                builder.AddMarkupContent(10, "<h3>Please close the application and install the new version</h3>\r\n            ");
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseApplication));
                builder.AddContent(13, "Close");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(14, "<span class=\"icon info-icon\" style=\"color:#0d6efd; font-size:8rem\">&#xe94f;</span>\r\n            ");
                builder.AddMarkupContent(15, "<h1>New application version is available!</h1>\r\n            ");
                builder.AddMarkupContent(16, "<h3>Press \"Download\" button to start downloading latest version</h3>\r\n            ");
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadInstallation));
                builder.AddContent(19, "Download");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
