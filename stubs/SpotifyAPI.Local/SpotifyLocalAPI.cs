// A replacement for SpotifyLocalAPI of the SpotifyAPI-NET local API, which no registry here serves,
// with only the members that src/ConsoleApplication/Program.cs calls. It finds the Spotify client's
// processes by name and talks to the client's local web helper over HTTP on 127.0.0.1, at the port
// in SPOTIFY_HELPER_PORT (4381 when it is not set).
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;

namespace SpotifyAPI.Local
{
    public class SpotifyLocalAPI
    {
        private readonly HttpClient _http;
        private string _csrf;

        /// <param name="timeout">Seconds that a request to the web helper may take.</param>
        public SpotifyLocalAPI(int timeout)
        {
            var port = Environment.GetEnvironmentVariable("SPOTIFY_HELPER_PORT") ?? "4381";
            _http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromSeconds(timeout) };
        }

        public static bool IsSpotifyRunning() => Process.GetProcessesByName("Spotify").Length > 0;

        public static bool IsSpotifyWebHelperRunning() => Process.GetProcessesByName("SpotifyWebHelper").Length > 0;

        /// <summary>Gets the helper's token that every later request carries; false when the helper can't be reached.</summary>
        public bool Connect()
        {
            try
            {
                _csrf = Get("simplecsrf/token.json").GetProperty("token").GetString();
                return true;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        public JsonElement GetStatus() => Get("remote/status.json?csrf=" + _csrf);

        public void PlayURL(string uri, string context) =>
            Get("remote/play.json?uri=" + Uri.EscapeDataString(uri) + "&context=" + Uri.EscapeDataString(context) + "&csrf=" + _csrf);

        private JsonElement Get(string path) =>
            JsonDocument.Parse(_http.GetStringAsync(path).GetAwaiter().GetResult()).RootElement;
    }
}
