using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share the engine's one world, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's scene in a fresh play session with its own cloud folder, and records the
/// log so a test can see what the game said and that no script threw.
/// </summary>
public static class TestScene
{
    public static readonly List<string> log = new List<string>();
    public static readonly List<string> exceptions = new List<string>();
    public static string cloudDir;

    static TestScene()
    {
        Host.quiet = true;
        Debug.logged += (type, text) =>
        {
            log.Add(text);
            if (type == LogType.Exception)
            {
                exceptions.Add(text);
            }
        };
    }

    /// <summary>
    /// A new session; keepCloud starts it again on the last session's cloud files.
    /// </summary>
    public static Scene Start(bool keepCloud = false)
    {
        if (!keepCloud || cloudDir == null)
        {
            cloudDir = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
        }
        System.Environment.SetEnvironmentVariable("STEAM_CLOUD_DIR", cloudDir);
        log.Clear();
        exceptions.Clear();
        Scene scene = Scene.Load();
        scene.Run(2f);
        return scene;
    }

    public static string Screen(this Scene scene)
    {
        StringWriter writer = new StringWriter();
        scene.Show(writer);
        return writer.ToString();
    }

    public static void NoExceptions()
    {
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }
}
