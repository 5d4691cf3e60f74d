/*
 * Sample file dialog buttons are clicked with the dialog's answer fed in as a line of console
 * input. The tests check that an image is written, that a text file is read into a Text, and that
 * nothing is saved for an empty answer. Each test instance makes its own temp folder. Dispose
 * deletes the folder and points console input back at standard input.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FileDialogTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("dialog").FullName;

    public void Dispose()
    {
        // Console input is restored so a later test does not read a leftover answer.
        Console.SetIn(new StreamReader(Console.OpenStandardInput()));
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Puts the button's script in a scene, then clicks the button with the dialog's answer.
    /// </summary>
    private static T Click<T>(string answer, Action<T> setUp = null) where T : MonoBehaviour
    {
        T sample = null;
        EngineHost.RegisterScene("Sample", () =>
        {
            sample = new GameObject("Button").AddComponent<T>();
            // setUp runs while the scene is built, so fields such as output are set before the
            // scene's first frame.
            setUp?.Invoke(sample);
        });
        EngineHost.LoadScene("Sample");
        // One frame runs before the click, so the loaded scene has updated once.
        EngineHost.RunFrames(1);
        // The answer ends with a newline so it reads as one line.
        Console.SetIn(new StringReader(answer + "\n"));
        sample.GetComponent<Button>().onClick.Invoke();
        return sample;
    }

    [Fact]
    public void SaveImageWritesA100By100RedPng()
    {
        EngineHost.Reset();
        string path = Path.Combine(_folder, "image.png");

        Click<CanvasSampleSaveFileImage>(path);

        StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(path), StbImageSharp.ColorComponents.RedGreenBlue);
        Assert.Equal(100, image.Width);
        Assert.Equal(100, image.Height);
        // RGB is requested, so every pixel is three bytes and each must be pure red.
        for (int i = 0; i < image.Data.Length; i += 3)
        {
            Assert.Equal(new byte[] { 255, 0, 0 }, image.Data[i..(i + 3)]);
        }
    }

    [Fact]
    public void OpenShowsTheFileText()
    {
        EngineHost.Reset();
        string path = Path.Combine(_folder, "notes.txt");
        File.WriteAllText(path, "Some text");

        CanvasSampleOpenFileText sample = Click<CanvasSampleOpenFileText>(path, x => x.output = new GameObject("Output").AddComponent<Text>());
        // Five frames give the open time to finish before the text is read.
        EngineHost.RunFrames(5);

        Assert.Equal("Some text", sample.output.text);
    }

    [Fact]
    public void SaveTextWritesNothingWhenCancelledAndTheSampleTextOtherwise()
    {
        EngineHost.Reset();
        string path = Path.Combine(_folder, "sample.txt");

        // An empty answer acts as a cancel, so the folder stays empty.
        CanvasSampleSaveFileText sample = Click<CanvasSampleSaveFileText>("");
        Assert.Empty(Directory.GetFiles(_folder));

        // The same sample is clicked again, this time with a path.
        Console.SetIn(new StringReader(path + "\n"));
        sample.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(path));
    }
}
