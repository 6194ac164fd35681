// Stand-in for the vendor's model catalogue and download server, which ModelManager reads the
// catalogue (models-new.json) and downloads Ollama, models and modelfiles from.
// Usage: catalogue <host:port> <folder>.
// GET /pull/record/getTencentDownloadInfo?...&filePath=F answers {"data":{"url":"http://<host:port>/F"}};
// GET or HEAD /<path> serves the file <folder>/<path>, honouring "Range: bytes=a-b" (or "a-") with
// 206 and Content-Range so downloads resume; a missing file is 404. Nothing else is served.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: catalogue <host:port> <folder>");
    return 1;
}
var (host, folder) = (args[0], Path.GetFullPath(args[1]));
var listener = new HttpListener();
listener.Prefixes.Add($"http://{host}/");
listener.Start();
Console.Error.WriteLine($"Listening on {host}, serving {folder}");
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
        if (req.HttpMethod == "GET" && path == "/pull/record/getTencentDownloadInfo")
        {
            var body = new JsonObject { ["data"] = new JsonObject { ["url"] = $"http://{host}/{req.QueryString["filePath"]}" } };
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            res.ContentType = "application/json";
            res.ContentLength64 = bytes.Length;
            await res.OutputStream.WriteAsync(bytes);
        }
        else if (req.HttpMethod == "GET" || req.HttpMethod == "HEAD")
        {
            await ServeFileAsync(req, res, Path.Combine(folder, Uri.UnescapeDataString(path.TrimStart('/'))));
        }
        else
        {
            res.StatusCode = 405;
        }
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine(ex.Message);
        try { res.StatusCode = 500; } catch { }
    }
    finally
    {
        try { res.Close(); } catch { }
    }
}

async Task ServeFileAsync(HttpListenerRequest req, HttpListenerResponse res, string file)
{
    if (!File.Exists(file))
    {
        res.StatusCode = 404;
        return;
    }
    using var stream = File.OpenRead(file);
    long length = stream.Length, from = 0, to = length - 1;
    res.ContentType = "application/octet-stream";
    res.AddHeader("Accept-Ranges", "bytes");
    var range = req.Headers["Range"];
    if (range != null && range.StartsWith("bytes="))
    {
        var parts = range.Substring(6).Split('-');
        from = long.Parse(parts[0]);
        if (parts.Length > 1 && parts[1] != "") to = Math.Min(long.Parse(parts[1]), length - 1);
        if (from > to)
        {
            res.StatusCode = 416;
            res.AddHeader("Content-Range", $"bytes */{length}");
            return;
        }
        res.StatusCode = 206;
        res.AddHeader("Content-Range", $"bytes {from}-{to}/{length}");
    }
    res.ContentLength64 = to - from + 1;
    if (req.HttpMethod == "HEAD") return;
    stream.Position = from;
    var buffer = new byte[81920];
    for (long left = to - from + 1; left > 0;)
    {
        int n = await stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, left)));
        if (n == 0) break;
        await res.OutputStream.WriteAsync(buffer.AsMemory(0, n));
        left -= n;
    }
}
