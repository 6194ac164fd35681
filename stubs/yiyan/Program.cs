// Stand-in for Baidu's Yiyan (ERNIE Bot) service that YiyanChatClient calls: the OAuth token
// endpoint and the streaming chat endpoint. Usage: yiyan <host:port> <api_key> <secret_key>.
// POST /oauth/2.0/token?grant_type=client_credentials&client_id=..&client_secret=.. issues an
// access_token for the right key pair and refuses any other (401).
// POST /rpc/2.0/ai_custom/v1/wenxinworkshop/chat/<model>?access_token=.. answers an issued token
// with server-sent events (result, is_end, usage) echoing the last user message; a wrong token,
// path or message list gets one JSON line with error_code and error_msg. Nothing here is a real model.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: yiyan <host:port> <api_key> <secret_key>");
    return 1;
}
var (host, apiKey, secretKey) = (args[0], args[1], args[2]);
const string ChatPath = "/rpc/2.0/ai_custom/v1/wenxinworkshop/chat/";
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var tokens = new ConcurrentDictionary<string, bool>();
var listener = new HttpListener();
listener.Prefixes.Add($"http://{host}/");
listener.Start();
Console.Error.WriteLine($"Listening on {host}");
while (true)
{
    var ctx = await listener.GetContextAsync();
    _ = Task.Run(() => HandleAsync(ctx));
}

async Task HandleAsync(HttpListenerContext ctx)
{
    var (req, res) = (ctx.Request, ctx.Response);
    try
    {
        var path = req.Url!.AbsolutePath;
        if (req.HttpMethod == "POST" && path == "/oauth/2.0/token") await TokenAsync(req, res);
        else if (req.HttpMethod == "POST" && path.StartsWith(ChatPath) && path.Length > ChatPath.Length) await ChatAsync(req, res);
        else await WriteAsync(res, Error(1, $"unsupported method: {req.HttpMethod} {path}"));
    }
    catch (Exception ex)
    {
        try { await WriteAsync(res, Error(4, ex.Message)); } catch { }
    }
    finally
    {
        try { res.Close(); } catch { }
    }
}

async Task TokenAsync(HttpListenerRequest req, HttpListenerResponse res)
{
    var q = req.QueryString;
    if (q["grant_type"] != "client_credentials")
    {
        res.StatusCode = 400;
        await WriteAsync(res, new JsonObject { ["error"] = "unsupported_grant_type", ["error_description"] = "grant_type must be client_credentials" });
    }
    else if (q["client_id"] != apiKey || q["client_secret"] != secretKey)
    {
        res.StatusCode = 401;
        await WriteAsync(res, new JsonObject { ["error"] = "invalid_client", ["error_description"] = "unknown client id or secret" });
    }
    else
    {
        var token = Guid.NewGuid().ToString("N");
        // An issued token never expires in this stub and is never removed, though expires_in is
        // sent. The real service's tokens expire.
        tokens[token] = true;
        await WriteAsync(res, new JsonObject { ["access_token"] = token, ["expires_in"] = 2592000 });
    }
}

// The messages must alternate user/assistant, starting and ending with the user.
async Task ChatAsync(HttpListenerRequest req, HttpListenerResponse res)
{
    if (!tokens.ContainsKey(req.QueryString["access_token"] ?? ""))
    {
        await WriteAsync(res, Error(2, "access token invalid or no longer valid"));
        return;
    }
    using var sr = new StreamReader(req.InputStream, Encoding.UTF8);
    var messages = JsonNode.Parse(await sr.ReadToEndAsync())?["messages"] as JsonArray ?? new JsonArray();
    if (messages.Count % 2 == 0 || messages.Select((m, i) => (string)m?["role"] == (i % 2 == 0 ? "user" : "assistant")).Contains(false))
    {
        await WriteAsync(res, Error(3, "messages must alternate user and assistant and end with user"));
        return;
    }
    var question = (string)messages[^1]["content"] ?? "";
    var pieces = ("You said: " + question).Split(' ').Select((w, i) => i == 0 ? w : " " + w).ToArray();
    var promptTokens = messages.Sum(m => ((string)m?["content"] ?? "").Length);
    var id = "as-" + Guid.NewGuid().ToString("N");
    res.ContentType = "text/event-stream";
    res.SendChunked = true;
    for (int i = 0; i < pieces.Length; i++)
    {
        var chunk = new JsonObject
        {
            ["id"] = id, ["object"] = "chat.completion", ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["sentence_id"] = i, ["is_end"] = i == pieces.Length - 1, ["result"] = pieces[i],
            ["usage"] = new JsonObject { ["prompt_tokens"] = promptTokens, ["completion_tokens"] = i + 1, ["total_tokens"] = promptTokens + i + 1 },
        };
        await WriteAsync(res, "data: " + chunk.ToJsonString(json) + "\n\n");
        await Task.Delay(20);
    }
}

JsonObject Error(int code, string message) => new JsonObject { ["error_code"] = code, ["error_msg"] = message };

async Task WriteAsync(HttpListenerResponse res, object body)
{
    if (body is JsonNode) res.ContentType = "application/json";
    var bytes = Encoding.UTF8.GetBytes(body is JsonNode node ? node.ToJsonString(json) : (string)body);
    await res.OutputStream.WriteAsync(bytes);
    await res.OutputStream.FlushAsync();
}
