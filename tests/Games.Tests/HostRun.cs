using System;
using System.IO;

/// <summary>Runs a scene through the host as a user would, in a fresh data folder; returns what it printed.</summary>
public static class HostRun
{
    public static string NewDataDir()
    {
        var data = Path.Combine(Path.GetTempPath(), "games-test-" + Path.GetRandomFileName());
        Directory.CreateDirectory(data);
        return data;
    }

    public static string Run(string scene, float seconds, params string[] input) => RunIn(NewDataDir(), null, scene, seconds, input);

    /// <summary>Runs in the given data folder; setup runs on the fresh engine before the scene is built.</summary>
    public static string RunIn(string data, Action setup, string scene, float seconds, params string[] input)
    {
        var output = new StringWriter();
        Host.Program.Run(scene, seconds, input, data, output, setup);
        return output.ToString();
    }
}
