/*
 * Tests check what the Javascript and Setter code writes to standard output and stores on a
 * PreviewManager. ReadPage uses libc dup and dup2 to point file descriptor 1 at a temporary file
 * while an action runs, then restores it and returns the captured text. Each test calls
 * EngineHost.Reset first, and the second test registers a scene that builds its components before
 * loading it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

public class WebPageTests
{
    [DllImport("libc")]
    private static extern int dup(int fd);

    [DllImport("libc")]
    private static extern int dup2(int oldFd, int newFd);

    [DllImport("libc")]
    private static extern int close(int fd);

    /// <summary>
    /// Runs the action with the process's standard output (fd 1), where the page stand-in prints,
    /// sent to a file, and returns what was printed.
    /// </summary>
    private static string ReadPage(Action action)
    {
        string path = Path.GetTempFileName();
        // Keeps a copy of the current stdout so the finally block can restore it even if the
        // action throws, then closes the extra descriptor.
        int saved = dup(1);
        using (FileStream file = File.OpenWrite(path))
        {
            dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
            try
            {
                action();
            }
            finally
            {
                dup2(saved, 1);
                close(saved);
            }
        }
        // Read only after the using block has closed the stream and stdout points back to its
        // saved descriptor.
        string page = File.ReadAllText(path);
        File.Delete(path);
        return page;
    }

    [Fact]
    public void BoolArrayReachesThePageAsInts()
    {
        EngineHost.Reset();

        string page = ReadPage(() => Javascript.Return("answers", new[] { true, false, true }));

        // true and false appear as 1 and 0, and the trailing 3 matches the element count.
        Assert.Contains("ReturnIntArray(\"answers\", [1, 0, 1], 3)", page);
    }

    [Fact]
    public void ValuesPushedThroughSetterLandInPreviewManager()
    {
        EngineHost.Reset();
        PreviewManager preview = null;
        Setter setter = null;
        EngineHost.RegisterScene("Preview", () =>
        {
            preview = new GameObject("PreviewManager").AddComponent<PreviewManager>();
            setter = new GameObject("Setter").AddComponent<Setter>();
            // _manager is non-public, so reflection links this Setter to the new PreviewManager.
            typeof(Setter).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(setter, preview);
        });

        string page = ReadPage(() =>
        {
            EngineHost.LoadScene("Preview");
            EngineHost.RunFrames(1);
        });
        // These calls run after ReadPage returns, so only the scene load and first frame are
        // captured. The assertions expect 2 to read as true and 0 as false.
        setter.SetBoolValue(2);
        setter.SetIntValue(7);
        setter.SetFloatValue(0.25f);
        setter.NeedUpdate();

        Assert.Contains("Ready()", page);
        Assert.True(preview.myBoolValue);
        Assert.Equal(7, preview.myIntValue);
        Assert.Equal(0.25f, preview.myFloatValue);
        Assert.True(preview.needUpdate);
        setter.SetBoolValue(0);
        Assert.False(preview.myBoolValue);
    }
}
