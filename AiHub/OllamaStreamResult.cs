/*
 * One line of Ollama's streamed reply: a status text, an error message, or both, with absent
 * fields left null.
 */
using Newtonsoft.Json;

namespace AiHub;


public class OllamaStreamResult
{
    [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
    public string Status { get; set; }

    [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
    public string Error { get; set; }
}
