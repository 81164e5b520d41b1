/*
 * Plays the first command-line argument as a URL through the local Spotify client, but only after
 * confirming that the client and its web helper are running and that a connection succeeds.
 */
using System;

namespace ConsoleApplication
{
    class Program
    {
        private static SpotifyAPI.Local.SpotifyLocalAPI _spotify;

        public static int Main(string[] args)
        {
            // Exit code 1 comes only from a missing argument; every later early exit returns 0.
            if (args.Length == 0) {
                Console.WriteLine("Please enter a numeric argument.");
                return 1;
            }


            _spotify = new SpotifyAPI.Local.SpotifyLocalAPI(50);
            if (!SpotifyAPI.Local.SpotifyLocalAPI.IsSpotifyRunning()) {
                return 0;
            }
            if (!SpotifyAPI.Local.SpotifyLocalAPI.IsSpotifyWebHelperRunning()) {
                return 0;
            }
            if (!_spotify.Connect()) {
                return 0;
            }

            _spotify.GetStatus();
            _spotify.PlayURL(args[0], "");
            return 0;
        }

    }
}
