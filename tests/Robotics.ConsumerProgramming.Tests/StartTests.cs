/*
 * Checks the app's first screens and its navigation history with bUnit, against either the shared
 * local backend or a host that cannot resolve. The tests cover the home page loading the catalog
 * and offering brands, and the switch to the no-internet page and back. They also check that
 * NavigationService ignores a repeat of the current page.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Robotics.ConsumerProgramming.Components.Layout;
using Robotics.ConsumerProgramming.Components.Pages;
using Robotics.ConsumerProgramming.Managers;

namespace Robotics.ConsumerProgramming.Tests;

public class StartTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Home_reaches_the_brand_choice_and_the_status_bar_shows_version_and_no_mower()
    {
        await using var context = TestApp.CreateContext(await TestApp.DefaultBackendUrlAsync());

        var home = context.Render<Home>();
        var statusBar = context.Render<StatusBarComponent>();

        home.WaitForAssertion(() =>
        {
            Assert.Contains("Robotic Mower Upgrade Tool", home.Markup);
            // Three brand logos must show inside the wait, and IsCatalogLoaded is asserted right
            // after it.
            Assert.Equal(3, home.FindAll("#choose-brand-div img").Count);
        }, Wait);
        Assert.True(context.Services.GetRequiredService<CatalogService>().IsCatalogLoaded);
        statusBar.WaitForAssertion(() => Assert.Contains("Not Connected", statusBar.Markup), Wait);
        Assert.Contains("Version: 1.0.0", statusBar.Markup);

        home.Find("#dorderen-logo").Click();
        Assert.EndsWith("/brand/DordeRen", context.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Home_opens_the_no_internet_page_when_the_backend_host_cannot_be_reached()
    {
        await using var context = TestApp.CreateContext(TestApp.UnreachableBackendUrl);
        var navigationManager = context.Services.GetRequiredService<NavigationManager>();

        var home = context.Render<Home>();

        await TestApp.WaitUntilAsync(() => navigationManager.Uri.EndsWith("/no-internet"));
        // The app has moved to /no-internet, yet home still shows its loading text and no catalog
        // was loaded.
        Assert.Contains("Loading..", home.Markup);
        Assert.False(context.Services.GetRequiredService<CatalogService>().IsCatalogLoaded);
    }

    [Fact]
    public async Task No_internet_page_goes_back_once_the_backend_answers_again()
    {
        await using var context = TestApp.CreateContext(await TestApp.DefaultBackendUrlAsync());
        var navigationManager = context.Services.GetRequiredService<NavigationManager>();
        // History is seeded with a brand page and then the no-internet page, so going back from it
        // must land on /brand/Meltedor once the default backend answers.
        context.Services.GetRequiredService<NavigationService>().NavigateTo("/brand/Meltedor");
        context.Services.GetRequiredService<NavigationService>().NavigateTo("/no-internet");

        var page = context.Render<NoInternetPage>();

        Assert.Contains("Lost connection to internet", page.Markup);
        await TestApp.WaitUntilAsync(() => navigationManager.Uri.EndsWith("/brand/Meltedor"));
    }

    [Fact]
    public async Task Navigation_service_does_not_stack_the_page_it_is_already_on()
    {
        await using var context = TestApp.CreateContext(TestApp.UnreachableBackendUrl);
        var navigationManager = context.Services.GetRequiredService<NavigationManager>();
        var navigationService = context.Services.GetRequiredService<NavigationService>();

        // Two calls for the same page push one entry, so a single NavigateBack already returns to
        // the base URI.
        navigationService.NavigateTo("/brand/Belbevex");
        navigationService.NavigateTo("/brand/Belbevex");
        navigationService.NavigateBack();
        Assert.Equal(navigationManager.BaseUri, navigationManager.Uri);

        // With the history empty, going back again stays on the base URI.
        navigationService.NavigateBack();
        Assert.Equal(navigationManager.BaseUri, navigationManager.Uri);
    }
}
