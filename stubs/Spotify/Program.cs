// A stand-in for the Spotify desktop client and its local web helper, which this machine lacks.
// Started as Spotify, it starts its copy SpotifyWebHelper: the two processes that the command looks
// for. The helper answers the token, status and play requests on 127.0.0.1, at the port in
// SPOTIFY_HELPER_PORT (4381 when it is not set), and prints each URI that it is asked to play.
using System.Diagnostics;
using System.Net;
using System.Text.Json;

var self = Environment.ProcessPath!;
if (Path.GetFileNameWithoutExtension(self) != "SpotifyWebHelper")
{
    using var helper = Process.Start(Path.Combine(Path.GetDirectoryName(self)!, "SpotifyWebHelper" + Path.GetExtension(self)))!;
    helper.WaitForExit();
    return;
}

var port = Environment.GetEnvironmentVariable("SPOTIFY_HELPER_PORT") ?? "4381";
var token = Guid.NewGuid().ToString("N");
string? playing = null;
using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Web helper listening on 127.0.0.1:{port}");
while (true)
{
    var request = listener.GetContext();
    var query = request.Request.QueryString;
    var path = request.Request.Url!.AbsolutePath;
    if (path == "/remote/play.json" && query["csrf"] == token)
    {
        playing = query["uri"];
        Console.WriteLine($"Playing {playing} (context \"{query["context"]}\")");
    }
    object? answer = path switch
    {
        "/simplecsrf/token.json" => new { token },
        _ when query["csrf"] != token => null,
        "/remote/status.json" or "/remote/play.json" => new { running = true, playing = playing is not null, track_uri = playing },
        _ => null,
    };
    request.Response.StatusCode = answer is null ? 403 : 200;
    JsonSerializer.Serialize(request.Response.OutputStream, answer);
    request.Response.Close();
}
