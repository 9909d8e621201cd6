using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

// The player's part in the tests: frames run as the player runs them.
static class Frames
{
    public static bool RunUntil(Func<bool> done, double seconds = 20)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // Checked before each frame, so a condition already true runs no frame.
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            StandIn.RunFrame();
            Thread.Sleep(10);
        }
        return true;
    }

    public static MonoBehaviour Host()
    {
        return new GameObject("host").AddComponent<MonoBehaviour>();
    }

    public static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }
}
