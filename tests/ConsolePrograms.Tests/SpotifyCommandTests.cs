/*
 * Runs the built console command as its own process, pointed by SPOTIFY_HELPER_PORT at a loopback
 * port, and checks its exit code and output. WhileRunning launches the program from stubs/Spotify
 * under a chosen process name on that same port. It waits for the program's first printed line,
 * runs the command, then kills the whole process tree and returns everything printed, so a test
 * can see whether a play request reached the helper.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ConsolePrograms.Tests;

// The command runs as its user starts it, against the stand-in client from stubs/ on a free port.
public class SpotifyCommandTests
{
    private const string Uri = "spotify:track:6rqhFgbbKwnb9MLmUQDhG6";
    private readonly string port;

    public SpotifyCommandTests()
    {
        // Binding to port 0 lets the OS choose a free port; its number is kept and the listener
        // stopped so the helper can bind it instead.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
        free.Stop();
    }

    private (int ExitCode, string Output) RunCommand(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "ConsoleApplication.dll"), .. args]) { RedirectStandardOutput = true };
        start.Environment["SPOTIFY_HELPER_PORT"] = port;
        using var command = Process.Start(start)!;
        var output = command.StandardOutput.ReadToEnd();
        command.WaitForExit();
        return (command.ExitCode, output);
    }

    // Starts the stand-in under the given process name and waits until its helper listens.
    private List<string> WhileRunning(string name, Action action)
    {
        // Maps this test's output folder to the matching build folder of stubs/Spotify by swapping
        // that one path segment, so the rest of the path stays the same.
        var folder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "ConsolePrograms.Tests"), Path.Combine("stubs", "Spotify"));
        var start = new ProcessStartInfo(Path.Combine(folder, name + Path.GetExtension(Environment.ProcessPath))) { RedirectStandardOutput = true };
        start.Environment["SPOTIFY_HELPER_PORT"] = port;
        var lines = new List<string>();
        var listening = new ManualResetEventSlim();
        using var standIn = Process.Start(start)!;
        // The helper's first printed line is its listening notice, so any line sets the event;
        // null Data only marks the end of output.
        standIn.OutputDataReceived += (_, e) => { if (e.Data is null) return; lock (lines) lines.Add(e.Data); listening.Set(); };
        standIn.BeginOutputReadLine();
        try
        {
            Assert.True(listening.Wait(10000));
            action();
        }
        finally
        {
            // Killing the whole tree matters when started as Spotify, because that process
            // launches SpotifyWebHelper and waits on it.
            standIn.Kill(entireProcessTree: true);
            standIn.WaitForExit();
        }
        return lines;
    }

    [Fact]
    public void NoArgumentAsksForOne()
    {
        var (exitCode, output) = RunCommand();

        Assert.Equal(1, exitCode);
        Assert.Equal("Please enter a numeric argument." + Environment.NewLine, output);
    }

    [Fact]
    public void AsksTheRunningClientToPlayTheUri()
    {
        var exitCode = -1;
        var lines = WhileRunning("Spotify", () => exitCode = RunCommand(Uri).ExitCode);

        Assert.Equal(0, exitCode);
        Assert.Contains(lines, line => line.StartsWith("Playing " + Uri + " "));
    }

    [Fact]
    public void AsksNothingWhenTheClientIsNotRunning()
    {
        var exitCode = -1;
        var lines = WhileRunning("SpotifyWebHelper", () => exitCode = RunCommand(Uri).ExitCode);

        Assert.Equal(0, exitCode);
        Assert.DoesNotContain(lines, line => line.StartsWith("Playing"));
    }
}
