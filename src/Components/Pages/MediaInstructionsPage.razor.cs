/*
 * Renders a step-by-step video walkthrough for connecting or disconnecting a device, chosen by the
 * instructionType route segment. OnInitializedAsync parses that segment, checks internet access,
 * fetches a media packet for MediaIndex and sorts its entries into numbered Instructions and, for
 * connections, RequiredTools. BuildRenderTree then shows the video whose page number equals Index,
 * with back and next areas that call PreviousInstruction and NextInstruction, which move Index
 * through UpdateIndex. Until Instructions holds Index, the body shows ErrorMessage if one is set,
 * otherwise a spinner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;
using CommunityToolkit.Mvvm.Messaging;
using System.Text.Json;

namespace Robotics.ConsumerProgramming.Components.Pages;

/// <summary>
/// Component for updating the media of the current instrcutionpage
/// </summary>
[Route("/instructions/{instructionType}/{MediaIndex:int}/{Index:int}")]
public class MediaInstructionsPage : ComponentBase
{
    /// <summary>
    /// Backing field so the MediaIndex setter can schedule a re-render whenever the router or
    /// parent assigns a new value.
    /// </summary>
    private int _mediaIndex;

    /// <summary>
    /// Setting this only re-renders; media for the new value are not fetched, since GetMediaPacket
    /// is called from OnInitializedAsync alone. The task returned by InvokeAsync is discarded.
    /// </summary>
    [Parameter]
    public int MediaIndex { get => _mediaIndex; set { _mediaIndex = value; _ = InvokeAsync(StateHasChanged); } }

    /// <summary>
    /// The index of the media the first media is index 1
    /// </summary>
    [Parameter]
    public int Index { get; set; } = 1;

    /// <summary>
    /// The names of the media that is connected to the parameter
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "names")]
    public string GroupedNames { get; set; } = string.Empty;

    /// <summary>
    /// The Model name of the naviagted device.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "modelname")]
    public string ModelName { get; set; } = string.Empty;

    /// <summary>
    /// Represents a collection of media instruction URIs, where the key is the page number and the value is the URI
    /// of the media resource.
    /// </summary>
    /// <remarks>The dictionary is populated from the media packet when the page is initialized.</remarks>
    public Dictionary<int, Uri> Instructions { get; set; } = new Dictionary<int, Uri>();

    /// <summary>
    /// Represents a collection of Tools with their number played in the sorted order.
    /// </summary>
    public Dictionary<int, Uri> RequiredTools { get; set; } = new Dictionary<int, Uri>();

    /// <summary>
    /// The instructionType of the media that should be loaded.
    /// </summary>
    [Parameter]
    public string instructionType { get; set; }

    /// <summary>
    /// Parsed form of instructionType, set in OnInitializedAsync; Title and every branch in the
    /// render tree read this rather than the raw string.
    /// </summary>
    private InstructionType InstructionType { get; set; }

    /// <summary>
    /// Get or sets the media service for managing media content initiasiation
    /// </summary>
    [Inject]
    public MediaService MediaService { get; set; }

    /// <summary>
    /// Gets or sets the navigation service
    /// </summary>
    [Inject]
    public NavigationService NavigationService { get; set; }

    /// <summary>
    /// Gets or sets the internet access service
    /// </summary>
    [Inject]
    public InternetAccessService InternetAccessService { get; set; }

    /// <summary>
    /// query for getting the catalog service.
    /// </summary>
    [Inject]
    public CatalogService CatalogService { get; set; }

    /// <summary>
    /// Null means no error; when set and no video matches Index, the body shows this text instead
    /// of the spinner.
    /// </summary>
    private string ErrorMessage { get; set; }

    /// <summary>
    /// Doubles as the key filter, because media keys containing this word become instructions.
    /// Every value other than Connection yields Disconnect.
    /// </summary>
    private string Title => InstructionType == InstructionType.Connection ? "Connection" : "Disconnect";


    /// <summary>
    /// Initiasiation of the page.
    /// </summary>
    /// <returns></returns>
    protected override async Task OnInitializedAsync()
    {
        // Case-insensitive, so 'connection' and 'Connection' both parse. On failure the page stops
        // here with an error and fetches nothing.
        if (!Enum.TryParse(instructionType, true, out InstructionType instructionTypeAsEnum))
        {
            ErrorMessage = "Invalid instruction type.";
            return;
        }
        InstructionType = instructionTypeAsEnum;

        // Checked before any messaging or fetching; without a connection the user is sent to the
        // no-internet page and Instructions stays empty.
        if (!await InternetAccessService.HasInternetConnection())
        {
            NavigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
            return;
        }

        if (InstructionType is InstructionType.Disconnect)
        {
            // Sent before the media packet is awaited, so recipients hear about the disconnect
            // even if no media is found.
            WeakReferenceMessenger.Default.Send(new ReadyToDisconnectDeviceMessage());
        }

        var mediaPacket = await MediaService.GetMediaPacket(MediaIndex, CancellationToken.None);
        if (mediaPacket != null)
        {
            // logik to proccess get instructinos and add all to the dictionary
            foreach (var packet in mediaPacket)
            {
                // Worked example: key 'Connection_3.mp4' contains the title, splits on '_' into
                // 'Connection' and '3.mp4', loses its extension to become '3' and is stored as
                // Instructions[3]. Only the second part is read, and a later key with the same
                // number replaces the earlier one.
                if (packet.Key.Contains(Title))
                {
                    var parts = packet.Key.Split('_');
                    if (parts.Length > 1)
                    {
                        var pageNumberString = parts[1];
                        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(pageNumberString);
                        if (int.TryParse(fileNameWithoutExtension, out var pageNumber))
                        {
                            Instructions[pageNumber] = packet.Value;
                        }
                    }
                }
                //Required tools are only shown on the connection instructions page.
                if (InstructionType is InstructionType.Connection)
                {
                    // A key such as 'RequiredTools/Tool_2.png' yields page number 2 in the same
                    // way. Keys that match both the title and this folder land in both
                    // dictionaries.
                    if (packet.Key.Contains("RequiredTools/"))
                    {
                        var parts = packet.Key.Split('_');
                        if (parts.Length > 1)
                        {
                            var pageNumberString = parts[1];
                            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(pageNumberString);
                            if (int.TryParse(fileNameWithoutExtension, out var pageNumber))
                            {
                                RequiredTools[pageNumber] = packet.Value;
                            }
                        }
                    }
                }

            }
        }
        else
        {
            // A null packet leaves both dictionaries empty, so the body shows this text.
            ErrorMessage = "No media found";
        }
    }

    /// <summary>
    /// Index is assigned before the first await, so the re-render that follows the click callback
    /// already shows the new video; the internet check runs afterwards and may navigate away.
    /// </summary>
    private async Task UpdateIndex(int index)
    {
        Index = index;
        if (!await InternetAccessService.HasInternetConnection())
        {
            if (!await InternetAccessService.HasInternetConnection())
            {
                NavigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
            }
        }
    }

    private async void PreviousInstruction()
    {
        // The lower bound is 1, the same test that decides whether the back label is drawn.
        if (Index > 1)
        {
            await UpdateIndex(Index - 1);
        }
    }

    private async void NextInstruction()
    {
        // The upper bound is the largest page number in Instructions. This handler is only
        // reachable from the rendered next area, which exists only while Instructions holds Index
        // and is therefore non-empty.
        if (Index < Instructions.Keys.Max())
        {
            await UpdateIndex(Index + 1);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Header with optional back button and title
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "header");
        // Only connection instructions get a back icon, which returns through NavigationService.
        if (InstructionType is InstructionType.Connection)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationService.NavigateBack()));
            builder.AddAttribute(4, "class", "icon back-icon");
            builder.AddMarkupContent(5, "&#xe934;");
            builder.CloseElement();
        }
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "instructions-title ");
        builder.AddContent(8, Title);
        builder.AddMarkupContent(9, " instructions <br>");
        // Connection shows GroupedNames under the title; other types show ModelName only when it
        // is non-empty.
        if (InstructionType is InstructionType.Connection)
        {
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "style", "font-size:16px; color: grey;");
            builder.AddContent(12, GroupedNames);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(ModelName))
        {
            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "style", "font-size:16px; color: grey;");
            builder.AddContent(15, ModelName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Instructions body
        builder.OpenElement(17, "div");
        // Adds the enum name as a second class, e.g. 'instructions Connection', so styles can
        // differ per type.
        builder.AddAttribute(18, "class", "instructions " + InstructionType.ToString());
        // Three states: a video when Index has an entry, the error text when ErrorMessage is set,
        // otherwise a spinner while loading.
        if (Instructions.ContainsKey(Index))
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "video-row");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "back-container");
            // The click handler is attached even when no label is drawn; PreviousInstruction
            // repeats the bound check, so clicks at page 1 do nothing.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousInstruction));
            if (Index > 1)
            {
                builder.AddMarkupContent(24, "<span class=\"icon\">&#xe934;</span>");
                builder.AddMarkupContent(25, "<span>BACK</span>");
            }
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "video-container");
            builder.OpenComponent<VideoInstructionsViewComponent>(29);
            builder.AddComponentParameter(30, "Uri", Instructions[Index]);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "next-container");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextInstruction));
            // The next label is hidden on the highest page number; NextInstruction applies the
            // same bound.
            if (Index < Instructions.Keys.Max())
            {
                builder.AddMarkupContent(35, "<span>NEXT</span>");
                builder.AddMarkupContent(36, "<span class=\"icon next-arrow\">&#xe936;</span>");
            }
            builder.CloseElement();

            builder.CloseElement();

            if (InstructionType is InstructionType.Connection)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "required-tools-div");
                // Tools are drawn in the dictionary's enumeration order, beneath every instruction
                // step.
                foreach (var tool in RequiredTools)
                {
                    builder.OpenElement(39, "img");
                    builder.AddAttribute(40, "draggable", "false");
                    builder.AddAttribute(41, "src", tool.Value);
                    builder.AddAttribute(42, "alt", "Tool Image");
                    builder.AddAttribute(43, "class", "tool-image");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        else if (ErrorMessage != null)
        {
            builder.OpenElement(44, "center");
            builder.OpenElement(45, "p");
            builder.AddContent(46, ErrorMessage);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "video-row");
            builder.OpenComponent<SpinnerComponent>(49);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
