/*
 * Play makes a new World and feeds it command lines one by one; Connect gives the four lobby
 * commands that type an address and port and press play. ServerListensOnTheGivenPort instead runs
 * the built program as its own process and writes the Connect script to its standard input. It
 * reads notices from standard output and the server log from standard error. Tests across the
 * classes share static state such as RoomManager.Instance, so the assembly attribute runs them one
 * at a time.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The start itself: the server's port from the command line, and the lobby's connect.</summary>
public class StartTests
{
    /// <summary>A new world with its server started, after the given commands.</summary>
    public static World Play(params string[] commands)
    {
        var world = new World(true);
        foreach (string command in commands)
            world.Command(command);
        return world;
    }

    public static string[] Connect(int port = 7777) => new[] { "type ip 127.0.0.1", $"type port {port}", "click play", "wait 0.1" };

    [Theory]
    [InlineData("-batchmode -port=7778", 7778)]
    [InlineData("-batchmode -port=70000", 7777)]
    [InlineData("-batchmode -port=7778 -port=x -port=7779", 7779)]
    [InlineData("-port=7778", 0)]
    public void ServerListensOnTheGivenPort(string args, int port)
    {
        var start = new ProcessStartInfo("dotnet", $"{Path.Combine(System.AppContext.BaseDirectory, "example.dll")} {args}") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        using Process process = Process.Start(start);
        // Without -batchmode no server starts, and the client's try on 7778 is refused;
        // -port=70000 gives 7777, and with 7778, x and 7779 the test expects 7779.
        process.StandardInput.Write(string.Join("\n", Connect(port == 0 ? 7778 : port)) + "\n");
        // Closing input ends the script, so the process can finish and ReadToEnd returns.
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd(), log = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.Contains(port == 0 ? "notify: Disconnected from Server!" : "notify: Connected to Server!", output);
        Assert.Equal(port != 0, log.Contains($"Server started with port: {port}"));
    }

    [Theory]
    [InlineData("7777", "notify: Connected to Server!")]
    [InlineData("7778", "notify: Disconnected from Server!")]
    [InlineData("", "notify: Please enter a valid IP address and port!")]
    [InlineData("99999", "notify: Invalid port!")]
    public void LobbyConnects(string port, string notice)
    {
        World world = Play("type ip 127.0.0.1", $"type port {port}", "click play", "wait 0.1");
        Assert.Equal(notice, world.Output.Last(line => line.StartsWith("notify:")));
        // Only a connection on 7777 shows the room panel.
        Assert.Equal(port == "7777", world.Output.Contains("roomPanel: shown"));
    }
}
