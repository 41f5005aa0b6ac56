/*
 * Shows the mower models of one brand, named in the route, as clickable cards grouped by media
 * index. Each time parameters are set, it checks internet access, parses the brand and groups the
 * catalog's models. It then fetches one product image per group in parallel and collects the cards
 * in a concurrent bag. Rendering sorts the bag, and clicking a card opens the connection
 * instructions for that media index.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Models;

namespace Robotics.ConsumerProgramming.Components.Pages;

[Route("/brand/{brand}")]
public class ListMowerModels : ComponentBase
{
    [Parameter]
    public required string Brand { get; set; }

    [Inject]
    private CatalogService CatalogService { get; set; } = null!;

    [Inject]
    private MediaService MediaService { get; set; } = null!;

    [Inject]
    private NavigationService NavigationService { get; set; } = null!;

    [Inject]
    private InternetAccessService InternetAccessService { get; set; } = null!;

    private bool IsLoading { get; set; } = true;
    /// <summary>
    /// A ConcurrentBag because Parallel.ForEachAsync adds items from several threads at once.
    /// </summary>
    private ConcurrentBag<MediaListItem> GroupedModels { get; set; } = [];

    /// <summary>
    /// Runs on every parameter set, so moving from one brand to another reuses the component and
    /// rebuilds the list.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!await InternetAccessService.HasInternetConnection())
        {
            NavigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
        }
        else
        {
            // Cleared first so cards from an earlier brand do not remain.
            GroupedModels.Clear();
            // Enum.TryParse is case-sensitive here; a value matching no Brand name leaves the bag
            // empty, and the page then renders nothing.
            if (Enum.TryParse(Brand, out Brand brandAsEnum))
            {
                var models = CatalogService.GetModelsByBrand(brandAsEnum);
                var groupedModels = models.GroupBy(m => m.MediaGroupIndex);


                await Parallel.ForEachAsync(groupedModels, async (modelGroup, cancel) =>
                {

                    // The group's model names in descending order with duplicates removed, joined
                    // with slashes: names A, C and A give "C / A".
                    var groupName = string.Join(" / ", modelGroup.Select(mg => mg.Model).OrderByDescending(mg => mg).Distinct());

                    // A group whose image URI comes back null gets no card at all.
                    var imageUrl = await MediaService.GetProductImageSasUri(modelGroup.Key, CancellationToken.None);
                    // Generation is read from the group's first model only and is used just for
                    // sorting the cards.
                    var generation = modelGroup.First().Generation;
                    if (imageUrl is not null)
                    {
                        GroupedModels.Add(new MediaListItem()
                        {
                            GroupedNames = groupName,
                            ImageSource = imageUrl,
                            MediaIndex = modelGroup.Key,
                            Generation = generation,
                        });
                    }
                });
            }
        }
        // IsLoading is cleared on every path, the no-internet one included, and the render is then
        // requested explicitly.
        IsLoading = false;
        await InvokeAsync(StateHasChanged);
    }

    private void ChooseMowerModel(int selectedMedia, string groupName)
    {
        // For media index 4 and names "B / A" this gives
        // /instructions/Connection/4/1?names=B%20%2F%20A; escaping keeps the names' slashes out of
        // the path.
        NavigationService.NavigateTo($"/instructions/{InstructionType.Connection}/{selectedMedia}/1?names={Uri.EscapeDataString(groupName)}");

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsLoading)
        {
            builder.AddMarkupContent(0, "<div class=\"header\"></div>\r\n    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "info-div");
            builder.OpenComponent<SpinnerComponent>(3);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // With no cards, for example after an unparsable brand, nothing is rendered, not even the
        // header or back button.
        if (!GroupedModels.Any())
            return;

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "header");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationService.NavigateBack()));
        builder.AddAttribute(8, "class", "icon back-icon");
        builder.AddMarkupContent(9, "&#xe934;");
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n        ");
        builder.OpenElement(11, "img");
        builder.AddAttribute(12, "draggable", "false");
        // The logo path uses the route value exactly as given.
        builder.AddAttribute(13, "src", $"./{Brand}_logo.png");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "mower-list");
        // The bag keeps no insertion order, so cards are sorted here: highest generation first,
        // then by grouped names descending.
        foreach (var mower in GroupedModels.OrderByDescending(gm => gm.Generation).ThenByDescending(gm => gm.GroupedNames))
        {
            // Every card shares sequence 16 inside its own region, so RenderMowerInfo's numbers
            // starting at 0 do not collide across iterations.
            builder.OpenRegion(16);
            RenderMowerInfo(builder, mower);
            builder.CloseRegion();
        }
        builder.CloseElement();
    }

    private void RenderMowerInfo(RenderTreeBuilder builder, MediaListItem mower)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mower-info");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseMowerModel(mower.MediaIndex, mower.GroupedNames)));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "mower-image");
        builder.OpenElement(5, "img");
        builder.AddAttribute(6, "draggable", "false");
        // Lazy loading keeps a long list from fetching every image up front.
        builder.AddAttribute(7, "loading", "lazy");
        builder.AddAttribute(8, "src", mower.ImageSource);
        builder.AddAttribute(9, "alt", "Mower Image");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n                ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "mower-name");
        builder.AddContent(13, mower.GroupedNames);
        builder.CloseElement();

        builder.CloseElement();
    }
}
