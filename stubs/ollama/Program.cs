// Stand-in for the Ollama server and its command line, for running the program's model code on
// a machine without Ollama. "ollama -v" prints a version; "ollama serve" listens on OLLAMA_HOST
// and keeps models under OLLAMA_MODELS. Replies echo the user's words; embeddings are normalised
// hashed character n-gram vectors of the input. Nothing here is a real model.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

const string Version = "0.5.7";
if (args.Length > 0 && (args[0] == "-v" || args[0] == "--version"))
{
    Console.WriteLine($"ollama version is {Version}");
    return 0;
}
if (args.Length == 0 || args[0] != "serve")
{
    Console.Error.WriteLine("usage: ollama serve | ollama -v");
    return 1;
}

var host = Environment.GetEnvironmentVariable("OLLAMA_HOST");
if (string.IsNullOrWhiteSpace(host)) host = "127.0.0.1:11434";
host = host.Replace("http://", "").TrimEnd('/');
var modelsDir = Environment.GetEnvironmentVariable("OLLAMA_MODELS");
if (string.IsNullOrWhiteSpace(modelsDir))
    modelsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ollama", "models");
var manifestsDir = Path.Combine(modelsDir, "manifests");
Directory.CreateDirectory(manifestsDir);

var listener = new HttpListener();
listener.Prefixes.Add($"http://{host}/");
if (host.StartsWith("127.0.0.1:")) listener.Prefixes.Add($"http://localhost:{host.Split(':')[1]}/");
listener.Start();
Console.Error.WriteLine($"Listening on {host} (version {Version})");
while (true)
{
    var ctx = await listener.GetContextAsync();
    _ = Task.Run(() => HandleAsync(ctx));
}

async Task HandleAsync(HttpListenerContext ctx)
{
    var req = ctx.Request;
    var res = ctx.Response;
    try
    {
        var path = req.Url!.AbsolutePath.TrimEnd('/');
        JsonNode body = null;
        if (req.HasEntityBody)
        {
            using var sr = new StreamReader(req.InputStream, Encoding.UTF8);
            body = JsonNode.Parse(await sr.ReadToEndAsync());
        }
        // Only these five routes are served. Ollama's other routes, such as /api/generate,
        // /api/pull and /api/show, get 404 here.
        switch ((req.HttpMethod, path))
        {
            case ("GET", "/api/tags"): await WriteJsonAsync(res, Tags()); break;
            case ("POST", "/api/create"): await CreateAsync(res, body); break;
            case ("POST", "/api/chat"): await OllamaChatAsync(res, body); break;
            case ("POST", "/v1/chat/completions"): await OpenAiChatAsync(res, body); break;
            case ("POST", "/v1/embeddings"): await EmbeddingsAsync(res, body); break;
            default:
                res.StatusCode = 404;
                await WriteJsonAsync(res, new JsonObject { ["error"] = $"{req.HttpMethod} {path} not found" });
                break;
        }
    }
    catch (Exception ex)
    {
        try
        {
            res.StatusCode = 500;
            await WriteJsonAsync(res, new JsonObject { ["error"] = ex.Message });
        }
        catch { }
    }
    finally
    {
        try { res.Close(); } catch { }
    }
}

JsonObject Tags()
{
    var models = new JsonArray();
    foreach (var file in Directory.GetFiles(manifestsDir, "*.json"))
    {
        var manifest = JsonNode.Parse(File.ReadAllText(file))!;
        models.Add(new JsonObject
        {
            ["name"] = (string)manifest["name"],
            ["model"] = (string)manifest["name"],
            ["size"] = (long)manifest["size"],
            ["details"] = new JsonObject { ["format"] = "gguf", ["family"] = (string)manifest["family"] },
        });
    }
    return new JsonObject { ["models"] = models };
}

// Registers a model from the GGUF blobs named in "files" (digest "sha256:x" is the file
// blobs/sha256-x); its family is the blob's general.architecture.
async Task CreateAsync(HttpListenerResponse res, JsonNode body)
{
    var name = (string)body?["model"];
    if (string.IsNullOrWhiteSpace(name))
    {
        res.StatusCode = 400;
        await WriteJsonAsync(res, new JsonObject { ["error"] = "model name is required" });
        return;
    }
    long size = 0;
    string family = null;
    foreach (var file in body["files"]?.AsObject() ?? new JsonObject())
    {
        var blob = Path.Combine(modelsDir, "blobs", ((string)file.Value ?? "").Replace(':', '-'));
        if (!File.Exists(blob))
        {
            res.StatusCode = 400;
            await WriteJsonAsync(res, new JsonObject { ["error"] = $"blob {file.Value} not found" });
            return;
        }
        family = GgufArchitecture(blob);
        if (family == null)
        {
            res.StatusCode = 400;
            await WriteJsonAsync(res, new JsonObject { ["error"] = $"blob {file.Value} is not a GGUF file" });
            return;
        }
        size += new FileInfo(blob).Length;
    }
    if (!name.Contains(':')) name += ":latest";
    res.ContentType = "application/x-ndjson";
    res.SendChunked = true;
    await WriteLineAsync(res, new JsonObject { ["status"] = "parsing GGUF" });
    File.WriteAllText(Path.Combine(manifestsDir, name.Replace(':', '_').Replace('/', '_') + ".json"),
        new JsonObject { ["name"] = name, ["size"] = size, ["family"] = family }.ToJsonString());
    await WriteLineAsync(res, new JsonObject { ["status"] = "writing manifest" });
    await WriteLineAsync(res, new JsonObject { ["status"] = "success" });
}

// general.architecture from the header of a GGUF file (version 2 or 3: magic, version, tensor
// count, then key/value pairs); null when the file is not GGUF.
string GgufArchitecture(string path)
{
    try
    {
        using var r = new BinaryReader(File.OpenRead(path));
        if (r.ReadUInt32() != 0x46554747) return null; // "GGUF"
        r.ReadUInt32();
        r.ReadUInt64();
        var count = r.ReadUInt64();
        for (ulong i = 0; i < count; i++)
        {
            var key = GgufString(r);
            var type = r.ReadUInt32();
            if (key == "general.architecture" && type == 8) return GgufString(r);
            SkipGgufValue(r, type);
        }
        return "";
    }
    catch (Exception ex) when (ex is EndOfStreamException || ex is IndexOutOfRangeException || ex is OverflowException)
    {
        return null;
    }
}

string GgufString(BinaryReader r) => Encoding.UTF8.GetString(r.ReadBytes(checked((int)r.ReadUInt64())));

// Value types 0-12: u8, i8, u16, i16, u32, i32, f32, bool, string, array, u64, i64, f64.
void SkipGgufValue(BinaryReader r, uint type)
{
    if (type == 8) r.BaseStream.Seek(checked((long)r.ReadUInt64()), SeekOrigin.Current);
    else if (type == 9)
    {
        var itemType = r.ReadUInt32();
        var n = r.ReadUInt64();
        for (ulong i = 0; i < n; i++) SkipGgufValue(r, itemType);
    }
    else r.BaseStream.Seek(new[] { 1, 1, 2, 2, 4, 4, 4, 1, 0, 0, 8, 8, 8 }[type], SeekOrigin.Current);
}

// The last user message of an OpenAI/Ollama style "messages" array.
string LastUserText(JsonNode body)
{
    var messages = body?["messages"]?.AsArray() ?? new JsonArray();
    for (int i = messages.Count - 1; i >= 0; i--)
    {
        if ((string)messages[i]?["role"] == "user")
        {
            var content = messages[i]["content"];
            return content is JsonValue ? (string)content : string.Join("", content!.AsArray().Select(p => (string)p?["text"] ?? ""));
        }
    }
    return string.Empty;
}

// The reply, in pieces: the words of the question, echoed.
string[] ReplyPieces(string question) =>
    ("You said: " + question).Split(' ').Select((w, i) => i == 0 ? w : " " + w).ToArray();

async Task OllamaChatAsync(HttpListenerResponse res, JsonNode body)
{
    var model = (string)body?["model"] ?? "";
    var question = LastUserText(body);
    // The think block comes for every model here. From Ollama it comes only when the model itself
    // writes one.
    var pieces = new[] { "<think>", "The user asked: " + question, "</think>" }.Concat(ReplyPieces(question)).ToArray();
    // This route always streams, unlike Ollama, which answers with one JSON object when the
    // request sets "stream" to false.
    res.ContentType = "application/x-ndjson";
    res.SendChunked = true;
    foreach (var piece in pieces)
    {
        await WriteLineAsync(res, OllamaChunk(model, piece, false));
        await Task.Delay(20);
    }
    await WriteLineAsync(res, OllamaChunk(model, "", true));
}

JsonObject OllamaChunk(string model, string content, bool done)
{
    var chunk = new JsonObject
    {
        ["model"] = model,
        ["created_at"] = DateTime.UtcNow.ToString("o"),
        ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = content },
        ["done"] = done,
    };
    if (done)
    {
        chunk["done_reason"] = "stop";
        chunk["prompt_eval_count"] = 1;
        chunk["eval_count"] = 1;
    }
    return chunk;
}

async Task OpenAiChatAsync(HttpListenerResponse res, JsonNode body)
{
    var model = (string)body?["model"] ?? "";
    var pieces = ReplyPieces(LastUserText(body));
    var id = "chatcmpl-" + Guid.NewGuid().ToString("N");
    var created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    var usage = new JsonObject { ["prompt_tokens"] = 1, ["completion_tokens"] = pieces.Length, ["total_tokens"] = pieces.Length + 1 };
    // This route always streams, unlike Ollama, which sends one JSON object here unless "stream"
    // is true.
    res.ContentType = "text/event-stream";
    res.SendChunked = true;
    for (int i = 0; i <= pieces.Length; i++)
    {
        var last = i == pieces.Length;
        var delta = new JsonObject { ["role"] = "assistant", ["content"] = last ? "" : pieces[i] };
        var chunk = new JsonObject
        {
            ["id"] = id, ["object"] = "chat.completion.chunk", ["created"] = created, ["model"] = model,
            ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["delta"] = delta, ["finish_reason"] = last ? "stop" : null }),
        };
        if (last) chunk["usage"] = usage;
        await WriteAsync(res, null, "data: " + chunk.ToJsonString() + "\n\n");
        await Task.Delay(20);
    }
    await WriteAsync(res, null, "data: [DONE]\n\n");
}

async Task EmbeddingsAsync(HttpListenerResponse res, JsonNode body)
{
    // Only a string input is read, unlike Ollama, which also takes an array of strings here. An
    // array makes the cast throw, so the answer is 500.
    var text = (string)body?["input"] ?? "";
    var data = new JsonArray(new JsonObject
    {
        ["object"] = "embedding", ["index"] = 0,
        ["embedding"] = new JsonArray(Embed(text).Select(v => (JsonNode)v).ToArray()),
    });
    await WriteJsonAsync(res, new JsonObject
    {
        ["object"] = "list", ["data"] = data, ["model"] = (string)body?["model"] ?? "",
        ["usage"] = new JsonObject { ["prompt_tokens"] = text.Length, ["total_tokens"] = text.Length },
    });
}

// A normalised vector of hashed character 1- to 3-grams: equal texts give equal vectors, texts
// that share words lie close.
float[] Embed(string text)
{
    const int dims = 1024;
    var v = new float[dims];
    var s = " " + text.ToLowerInvariant() + " ";
    for (int n = 1; n <= 3; n++)
    {
        for (int i = 0; i + n <= s.Length; i++)
        {
            uint h = 2166136261;
            foreach (var c in s.AsSpan(i, n)) h = (h ^ c) * 16777619;
            v[h % dims] += n;
        }
    }
    var norm = Math.Sqrt(v.Sum(x => (double)x * x));
    if (norm > 0) for (int i = 0; i < dims; i++) v[i] = (float)(v[i] / norm);
    return v;
}

async Task WriteJsonAsync(HttpListenerResponse res, JsonNode node) => await WriteAsync(res, "application/json", node.ToJsonString());

async Task WriteLineAsync(HttpListenerResponse res, JsonNode node) => await WriteAsync(res, null, node.ToJsonString() + "\n");

async Task WriteAsync(HttpListenerResponse res, string contentType, string text)
{
    if (contentType != null) res.ContentType = contentType;
    var bytes = Encoding.UTF8.GetBytes(text);
    await res.OutputStream.WriteAsync(bytes);
    await res.OutputStream.FlushAsync();
}
