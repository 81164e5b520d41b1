/*
 * Runs the built Greeting program as a separate dotnet process and checks that it prints exactly
 * one expected line and exits with code 0.
 */
using System.Diagnostics;
using Xunit;

namespace ConsolePrograms.Tests;

public class GreetingTests
{
    [Fact]
    public void PrintsTheGreeting()
    {
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Greeting.dll")]) { RedirectStandardOutput = true };
        using var greeting = Process.Start(start)!;
        var output = greeting.StandardOutput.ReadToEnd();
        greeting.WaitForExit();

        Assert.Equal("йооооу" + Environment.NewLine, output);
        Assert.Equal(0, greeting.ExitCode);
    }
}
