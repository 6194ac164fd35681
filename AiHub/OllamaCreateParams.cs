/*
 * Request body for Ollama's POST api/create, serialized by Newtonsoft.Json under the lower-case
 * names in the JsonProperty attributes. Every member except model is left out of the JSON when
 * null, so a caller sets only what it needs. Stream is bool? for the same reason: an unset value
 * is omitted instead of sent as false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AiHub;

public class OllamaCreateParams
{
    [JsonProperty("model")]
    public string Model { get; set; }

    [JsonProperty("from", NullValueHandling = NullValueHandling.Ignore)]
    public string From { get; set; }

    [JsonProperty("files", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string> Files { get; set; }

    [JsonProperty("adapters", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string> Adapters { get; set; }

    /// <summary>
    /// Template, License, Parameters and Messages are typed object, so any serializable value, such
    /// as a string, array or dictionary, is written as it is.
    /// </summary>
    [JsonProperty("template", NullValueHandling = NullValueHandling.Ignore)]
    public object Template { get; set; }

    [JsonProperty("license", NullValueHandling = NullValueHandling.Ignore)]
    public object License { get; set; }

    [JsonProperty("system", NullValueHandling = NullValueHandling.Ignore)]
    public string System { get; set; }

    [JsonProperty("parameters", NullValueHandling = NullValueHandling.Ignore)]
    public object Parameters { get; set; }

    [JsonProperty("messages", NullValueHandling = NullValueHandling.Ignore)]
    public object Messages { get; set; }

    [JsonProperty("stream", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Stream { get; set; }

    [JsonProperty("quantize", NullValueHandling = NullValueHandling.Ignore)]
    public string Quantize { get; set; }
}
