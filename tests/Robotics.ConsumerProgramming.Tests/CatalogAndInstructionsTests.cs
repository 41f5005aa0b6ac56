/*
 * Exercises the catalog-driven pages with bUnit in a context whose catalog is already loaded: the
 * brand list, lookups by device type and variant, and the instruction pages that step through
 * numbered videos for one media index. Markup checks go through WaitForAssertion because the pages
 * fill in asynchronously, and clicks are checked against the URI that the page hands to
 * NavigationManager.
 */
using Bunit;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Robotics.ConsumerProgramming.Components.Pages;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Tests;

public class CatalogAndInstructionsTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Brand_lists_one_entry_per_media_group_newest_generation_first_and_opens_its_instructions()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();

        var page = context.Render<ListMowerModels>(p => p.Add(c => c.Brand, "Belbevex"));

        // Four entries are expected, newest generation first; names joined with " / " are models
        // that share one media group and so one entry.
        page.WaitForAssertion(() => Assert.Equal(
            ["P0.05", "R100LiC", "R80Li / R70Li", "R45Li / R40Li / R38Li"],
            page.FindAll(".mower-name").Select(e => e.TextContent)), Wait);
        Assert.All(page.FindAll(".mower-image img"), img => Assert.EndsWith("/product.png", img.GetAttribute("src")));

        // The fourth card is "R45Li / R40Li / R38Li"; its click opens the Connection instructions
        // for media index 1 at step 1, passing the joined names as the names query parameter, and
        // UnescapeDataString undoes the encoding of its spaces and slashes.
        page.FindAll(".mower-info")[3].Click();
        Assert.EndsWith("/instructions/Connection/1/1?names=R45Li / R40Li / R38Li",
            Uri.UnescapeDataString(context.Services.GetRequiredService<NavigationManager>().Uri));
    }

    [Fact]
    public async Task Brand_that_is_not_spelled_as_in_the_catalog_lists_nothing()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();

        // "belbevex" differs from the catalog spelling only in case, yet the page must render no
        // markup at all, so the brand match is case-sensitive.
        var page = context.Render<ListMowerModels>(p => p.Add(c => c.Brand, "belbevex"));

        page.WaitForAssertion(() => Assert.Empty(page.Markup.Trim()), Wait);
    }

    [Fact]
    public async Task Catalog_lookups_answer_for_known_models_and_give_minus_one_and_empty_otherwise()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var catalog = context.Services.GetRequiredService<CatalogService>();

        // Type 29 with variant 4 is the P0.05 in media group 8; type 28 with variant 1 is unknown,
        // so the lookups give false, -1 and an empty name instead of throwing.
        Assert.True(catalog.IsDeviceSupported(29, 4));
        Assert.Equal("P0.05", catalog.GetModelName(29, 4));
        Assert.Equal(8, catalog.GetMediaIndex(29, 4));
        Assert.False(catalog.IsDeviceSupported(28, 1));
        Assert.Equal(-1, catalog.GetMediaIndex(28, 1));
        Assert.Equal(string.Empty, catalog.GetModelName(28, 1));
        // Order() sorts the model names so the check does not depend on the order in which the
        // catalog returns them.
        Assert.Equal(["RobR 1", "RobR 2", "RobS"], catalog.GetModelsByBrand(Brand.DordeRen).Select(m => m.Model).Order());
    }

    [Fact]
    public async Task Connection_instructions_step_through_the_videos_and_show_the_required_tools()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var navigationManager = context.Services.GetRequiredService<NavigationManager>();
        // The page shows the model names that it reads from the names query parameter, so that
        // parameter is put on the URI before rendering.
        navigationManager.NavigateTo(navigationManager.GetUriWithQueryParameter("names", "R45Li / R40Li / R38Li"));

        var page = context.Render<MediaInstructionsPage>(p => p
            .Add(c => c.instructionType, "Connection")
            .Add(c => c.MediaIndex, 1)
            .Add(c => c.Index, 1));

        // Video sources follow /media/{MediaIndex}/{Type}_{Index}.mp4; step 1 shows no BACK
        // button, and this connection step shows two tool images.
        page.WaitForAssertion(() => Assert.EndsWith("/media/1/Connection_1.mp4", page.Find("video source").GetAttribute("src")), Wait);
        Assert.Contains("Connection instructions", page.Markup);
        Assert.Contains("R45Li / R40Li / R38Li", page.Markup);
        Assert.Equal(2, page.FindAll("img.tool-image").Count);
        Assert.DoesNotContain("BACK", page.Markup);

        // NEXT goes to step 2, a second NEXT reaches step 3 where NEXT is gone because it is the
        // last step for this media group, and BACK then returns to step 2.
        page.Find(".next-container").Click();
        page.WaitForAssertion(() => Assert.EndsWith("/media/1/Connection_2.mp4", page.Find("video source").GetAttribute("src")), Wait);
        page.Find(".next-container").Click();
        page.WaitForAssertion(() => Assert.DoesNotContain("NEXT", page.Markup), Wait);
        page.Find(".back-container").Click();
        page.WaitForAssertion(() => Assert.EndsWith("/media/1/Connection_2.mp4", page.Find("video source").GetAttribute("src")), Wait);
    }

    [Fact]
    public async Task Disconnect_instructions_show_the_model_and_release_the_mower()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var statusChanges = new List<TifDeviceConnectionStatus>();
        context.Services.GetRequiredService<MowerConnectionService>().ConnectionStatusChanged += statusChanges.Add;
        var navigationManager = context.Services.GetRequiredService<NavigationManager>();
        navigationManager.NavigateTo(navigationManager.GetUriWithQueryParameter("modelname", "P0.05"));

        // The lower-case type "disconnect" is accepted, and the video file name still uses
        // "Disconnect".
        var page = context.Render<MediaInstructionsPage>(p => p
            .Add(c => c.instructionType, "disconnect")
            .Add(c => c.MediaIndex, 8)
            .Add(c => c.Index, 1));

        page.WaitForAssertion(() => Assert.EndsWith("/media/8/Disconnect_1.mp4", page.Find("video source").GetAttribute("src")), Wait);
        Assert.Contains("Disconnect instructions", page.Markup);
        Assert.Contains("P0.05", page.Markup);
        Assert.Empty(page.FindAll("img.tool-image"));
        // A Connected status message sent while the disconnect instructions are open must raise no
        // ConnectionStatusChanged on MowerConnectionService.
        WeakReferenceMessenger.Default.Send(new TifDeviceConnectionStatusMessage(TifDeviceConnectionStatus.Connected));
        Assert.Empty(statusChanges);
    }

    [Theory]
    [InlineData("Nonsense", 1, "Invalid instruction type.")]
    [InlineData("Connection", 99, "No media found")]
    public async Task Instructions_page_explains_what_it_cannot_show(string instructionType, int mediaIndex, string message)
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();

        var page = context.Render<MediaInstructionsPage>(p => p
            .Add(c => c.instructionType, instructionType)
            .Add(c => c.MediaIndex, mediaIndex)
            .Add(c => c.Index, 1));

        // An unknown instruction type and a media index with no media each give their own message
        // in the centered paragraph instead of a video.
        page.WaitForAssertion(() => Assert.Equal(message, page.Find("center p").TextContent), Wait);
    }
}
