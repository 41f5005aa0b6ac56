/*
 * Target for reading a product catalog from JSON, mapping createdFromVersion, created and models
 * onto properties through System.Text.Json property names.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Robotics.ConsumerProgramming.Models;

public class ProductCatalog
{
    [JsonPropertyName("createdFromVersion")]
    public string CreatedFromVersion { get; set; }

    [JsonPropertyName("created")]
    public DateTime Created { get; set; }

    [JsonPropertyName("models")]
    public IReadOnlyCollection<DeviceModel> Models { get; set; }
}
