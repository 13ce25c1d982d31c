using System.IO;

/// <summary>Runs a scene through the host as a user would, in a fresh data folder; returns what it printed.</summary>
public static class HostRun
{
    public static string Run(string scene, float seconds, params string[] input)
    {
        var data = Path.Combine(Path.GetTempPath(), "games-test-" + Path.GetRandomFileName());
        Directory.CreateDirectory(data);
        var output = new StringWriter();
        Host.Program.Run(scene, seconds, input, data, output);
        return output.ToString();
    }
}
