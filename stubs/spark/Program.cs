// Stand-in for the iFlytek Spark chat server that SparkChatClient talks to over WebSocket.
// Usage: spark <host:port> <app_id> <api_key> <api_secret>. The handshake's signed query
// (authorization, date, host) is checked with api_secret; the request frame must carry the app_id,
// parameter.chat and payload.message.text ending with a user message. The reply echoes that
// message in frames (payload.choices.status 0 first, 1 middle, 2 last with payload.usage);
// header.code is 0, or non-zero with a message for a refused frame. Nothing here is a real model.
using System.Globalization;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: spark <host:port> <app_id> <api_key> <api_secret>");
    return 1;
}
var (host, appId, apiKey, apiSecret) = (args[0], args[1], args[2], args[3]);
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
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
    try
    {
        var refusal = CheckSignedQuery(ctx.Request) ?? (ctx.Request.IsWebSocketRequest ? null : "WebSocket upgrade expected");
        if (refusal != null)
        {
            ctx.Response.StatusCode = 401;
            ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(new JsonObject { ["message"] = refusal }.ToJsonString()));
            ctx.Response.Close();
            return;
        }
        using var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
        var frame = JsonNode.Parse(await ReceiveTextAsync(ws));
        var sid = Guid.NewGuid().ToString("N");
        var texts = frame?["payload"]?["message"]?["text"] as JsonArray;
        var error = (string)frame?["header"]?["app_id"] != appId ? "header.app_id does not match"
            : frame["parameter"]?["chat"] is not JsonObject ? "parameter.chat is required"
            : texts == null || texts.Count == 0 || (string)texts[^1]?["role"] != "user" ? "payload.message.text must end with a user message"
            : null;
        if (error != null)
        {
            await SendAsync(ws, new JsonObject { ["header"] = new JsonObject { ["code"] = 1, ["message"] = error, ["sid"] = sid, ["status"] = 2 } });
        }
        else
        {
            var question = (string)texts[^1]["content"] ?? "";
            var pieces = ("You said: " + question).Split(' ').Select((w, i) => i == 0 ? w : " " + w).ToArray();
            // prompt_tokens here is the character count of all messages and completion_tokens the
            // frame count. The real service reports model tokens.
            var promptTokens = texts.Sum(t => ((string)t?["content"] ?? "").Length);
            for (int i = 0; i < pieces.Length; i++)
            {
                var status = i == 0 ? 0 : i == pieces.Length - 1 ? 2 : 1;
                var payload = new JsonObject
                {
                    ["choices"] = new JsonObject
                    {
                        ["status"] = status, ["seq"] = i,
                        ["text"] = new JsonArray(new JsonObject { ["content"] = pieces[i], ["role"] = "assistant", ["index"] = 0 }),
                    },
                };
                if (status == 2)
                {
                    payload["usage"] = new JsonObject { ["text"] = new JsonObject
                    {
                        ["prompt_tokens"] = promptTokens, ["completion_tokens"] = pieces.Length, ["total_tokens"] = promptTokens + pieces.Length,
                    } };
                }
                await SendAsync(ws, new JsonObject
                {
                    ["header"] = new JsonObject { ["code"] = 0, ["message"] = "Success", ["sid"] = sid, ["status"] = status },
                    ["payload"] = payload,
                });
                await Task.Delay(20);
            }
        }
        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine(ex.Message);
    }
}

// Checks the query the client signs: api_key, algorithm and headers in the base64 authorization,
// a date near now, the host, and the HMAC-SHA256 signature of "host/date/request-line".
string CheckSignedQuery(HttpListenerRequest req)
{
    string authorization = req.QueryString["authorization"], date = req.QueryString["date"], signedHost = req.QueryString["host"];
    if (authorization == null || date == null || signedHost == null) return "authorization, date and host are required";
    if (!DateTime.TryParseExact(date, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var at)
        || Math.Abs((DateTime.UtcNow - at).TotalMinutes) > 5) return "date is invalid or too far from now";
    if (signedHost != req.Url!.Host) return "host does not match";
    string origin;
    try { origin = Encoding.UTF8.GetString(Convert.FromBase64String(authorization)); }
    catch (FormatException) { return "authorization is not base64"; }
    var fields = Regex.Matches(origin, "(\\w+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
    if (fields.GetValueOrDefault("api_key") != apiKey) return "unknown api_key";
    if (fields.GetValueOrDefault("algorithm") != "hmac-sha256" || fields.GetValueOrDefault("headers") != "host date request-line")
        return "unsupported algorithm or headers";
    var signed = $"host: {signedHost}\ndate: {date}\nGET {req.Url.AbsolutePath} HTTP/1.1";
    var expected = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(apiSecret), Encoding.UTF8.GetBytes(signed)));
    return fields.GetValueOrDefault("signature") == expected ? null : "signature does not match";
}

async Task<string> ReceiveTextAsync(WebSocket ws)
{
    var buffer = new byte[4096];
    using var message = new MemoryStream();
    WebSocketReceiveResult result;
    do
    {
        result = await ws.ReceiveAsync(buffer, CancellationToken.None);
        message.Write(buffer, 0, result.Count);
    } while (!result.EndOfMessage);
    return Encoding.UTF8.GetString(message.ToArray());
}

async Task SendAsync(WebSocket ws, JsonNode frame) =>
    await ws.SendAsync(Encoding.UTF8.GetBytes(frame.ToJsonString(json)), WebSocketMessageType.Text, true, CancellationToken.None);
