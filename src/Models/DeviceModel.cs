using System;
using System.Text.Json.Serialization;
using TifBase.Robotics.Enumerations;

namespace Robotics.ConsumerProgramming.Models;

/// <summary>
///     Product data model.
/// </summary>
public record DeviceModel
{
    /// <summary>
    ///     Gets or sets the device variant.
    /// </summary>
    [JsonPropertyName("deviceVariant")]
    public int DeviceVariant { get; set; }

    /// <summary>
    ///     Gets or sets the device type.
    /// </summary>
    [JsonPropertyName("deviceType")]
    public int DeviceType { get; set; }

    /// <summary>
    ///     Gets or sets the model name.
    /// </summary>
    [JsonPropertyName("model")]
    public string Model { get; set; }

    /// <summary>
    ///     Gets or sets the brand name from json
    /// </summary>
    /// <value>The brand name.</value>
    [JsonPropertyName("brand")]
    public string BrandAsString { get; set; }

    /// <summary>
    ///     Gets the brand and converts the string to an Enum value
    /// </summary>
    /// <value>The brand.</value>
    public Enums.Brand Brand => Enum.Parse<Enums.Brand>(BrandAsString);

    /// <summary>
    /// These are System.Text.Json attributes, which Newtonsoft.Json ignores. Brand above parses
    /// BrandAsString again on every read and throws when the name is null or is not an Enums.Brand
    /// member.
    /// </summary>
    [JsonPropertyName("generation")]
    public Generation Generation { get; set; }

    /// <summary>
    ///     Gets or sets the media group index.
    /// </summary>
    [JsonPropertyName("mediaGroup")]
    public int MediaGroupIndex { get; set; }
}
