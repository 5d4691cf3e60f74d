/*
 * Tests of the analysis: one feeds a synthetic circular centre-of-gravity record straight to
 * AnalysisResult and checks its measures; the other three drive the simulated engine through
 * EngineHost, recording for a while and then stopping or quitting, and check what was written or
 * delivered. Each test calls EngineHost.Reset first. The dialog's answer is fed in as a console
 * line by BuildScene, and each test instance gets its own temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using Solvira.Device.Platform.Internal.Analysis;
using Solvira.Device.Platform.Internal.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class AnalysisTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test writes into a fresh temporary folder;
    /// Dispose deletes it with all its contents.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("analysis").FullName;

    public void Dispose()
    {
        // BuildScene replaced console input with a fixed string, so standard input is put back
        // here for whatever runs next.
        Console.SetIn(new StreamReader(Console.OpenStandardInput()));
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Builds the scene of a recording and its report, and gives the dialog's answer.
    /// </summary>
    private Analysis_Manager BuildScene(string answer)
    {
        // The answer is given as one console line: a file path to export to, or an empty line as
        // in the cancelled test.
        Console.SetIn(new StringReader(answer + "\n"));
        EngineHost.RegisterScene("Report", () =>
        {
            new GameObject("Analysis").AddComponent<Analysis_Manager>();
            Atom_PosturographicReport report = new GameObject("Report").AddComponent<Atom_PosturographicReport>();
            Camera camera = new GameObject("Page").AddComponent<Camera>();
            camera.targetTexture = new RenderTexture(210, 297, 24);
            report.reportCameras = new[] { camera };
            report.RecordData = report.gameObject.AddComponent<Text>();
            report.DataText = new GameObject("Data").AddComponent<Text>();
            report.VerticalAxisLabels = new[] { new GameObject("Label").AddComponent<Text>() };
            report.FrequencyGraphImage = new GameObject("Frequency").AddComponent<RawImage>();
            report.StatokinesigramGraphImage = new GameObject("Statokinesigram").AddComponent<RawImage>();
            report.StatokinesigramEllipseGraphImage = new GameObject("Ellipse").AddComponent<RawImage>();
        });
        EngineHost.LoadScene("Report");
        // Analysis_Manager.Instance is read only after a frame has run on the loaded scene.
        EngineHost.RunFrames(1);
        return Analysis_Manager.Instance;
    }

    [Fact]
    public void CircularSwayGivesItsAmplitudeMeanSpeedAndFrequency()
    {
        EngineHost.Reset();
        const float radius = 20f, period = 2f;
        Vector2 centre = new Vector2(5f, -3f);
        AnalysisRecord record = new AnalysisRecord();
        DateTime start = new DateTime(2024, 1, 1);

        // i runs from 0 to 400 inclusive, giving 401 samples 0.01 s apart, so the record spans 4.0
        // s, which is two full turns of the 2 s period.
        for (int i = 0; i <= 400; i++)
        {
            // The angle is 2π·t/period with t = i·0.01 s; at i = 200, t = 2 s and the angle is 2π,
            // one full turn.
            float angle = 2 * Mathf.PI * i * 0.01f / period;
            record.recordedData.Add(new RecordedData { date = start.AddSeconds(i * 0.01), staticVRRealCoG = centre + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius });
        }

        AnalysisResult result = new AnalysisResult(record);

        Assert.Equal(4.0, result.duration, 3);
        // Cos and sin swing between -20 and +20 around the centre, so the expected amplitude on
        // each axis is the diameter, 40.
        Assert.Equal(2 * radius, result.amplitude.x, 0.1f);
        Assert.Equal(2 * radius, result.amplitude.y, 0.1f);
        Assert.Equal(centre.x, result.averageRealCog.x, 0.1f);
        Assert.Equal(centre.y, result.averageRealCog.y, 0.1f);
        // Expected values: linear speed is the circumference over the period, 2π·20/2 ≈ 62.8;
        // angular speed is 360/2 = 180 degrees per second; the main frequency is 1/2 = 0.5 Hz.
        Assert.Equal(2 * Mathf.PI * radius / period, result.linearSpeed, 0.1f);
        Assert.Equal(360f / period, result.angularSpeed, 0.5f);
        Assert.Equal(1f / period, result.mainFrequency, 0.01f);
        // Expected area is π·5.991·20²/2 ≈ 3764, with a tolerance of 10.
        Assert.Equal(Mathf.PI * 5.991f * radius * radius / 2, result.confidenceEllipseRealArea, 10f);
    }

    [Fact]
    public void QuitDuringRecordingExportsPdfAndCsvAt90HzThenQuits()
    {
        EngineHost.Reset();
        string pdf = Path.Combine(_folder, "report.pdf");
        Analysis_Manager manager = BuildScene(pdf);
        manager.StartRecording();
        EngineHost.RunFor(0.5f);

        Application.Quit();

        Assert.True(EngineHost.RunUntilQuit(10f));
        Assert.Equal(1, PdfSharp.Pdf.IO.PdfReader.Open(pdf).PageCount);
        string[] lines = File.ReadAllLines(Path.Combine(_folder, "report.csv"));
        Assert.Equal("", lines[0]);
        Assert.StartsWith("Date (ms);CoP - ML (AU);CoP - AP (AU);CoP - ML (mm)", lines[1]);
        // The empty first line and the header are not counted; 0.5 s at 90 Hz is about 45 rows,
        // and the range 30 to 50 allows for frame timing.
        Assert.InRange(lines.Length - 2, 30, 50);
        for (int i = 2; i < lines.Length; i++)
        {
            // Row k must be stamped at k·1000/90 ms, within 1 ms; for k = 5 that is about 55.6 ms.
            // Each row has 15 fields separated by ';'.
            Assert.InRange(double.Parse(lines[i].Split(';')[0]) - (i - 2) * 1000.0 / 90, -1, 1);
            Assert.Equal(15, lines[i].Split(';').Length);
        }
    }

    [Fact]
    public void ARecordingHoldsNoSampleTakenAfterTheQuitWasAsked()
    {
        EngineHost.Reset();
        // The platform's manager comes first, as a persistent one from an earlier scene: it holds
        // the quit back while it levels the platform.
        MotionVRTests.ReadyPlatform();
        // No report scene is built here, so the record is taken from computedResultCallback
        // instead of from files.
        Analysis_Manager manager = new GameObject("Analysis").AddComponent<Analysis_Manager>();
        AnalysisRecord record = null;
        manager.computedResultCallback = (_, recorded) => record = recorded;
        manager.StartRecording();
        EngineHost.RunFor(0.5f);

        // The time is taken just before Quit, and the last sample must not be later than it, even
        // though the platform's manager delays the quit.
        DateTime asked = DateTime.Now;
        Application.Quit();
        Assert.True(EngineHost.RunUntilQuit(10f));
        Assert.True(record.recordedData.Last().date <= asked);
    }

    [Fact]
    public void CancelledDialogWritesNothingAndLetsQuit()
    {
        EngineHost.Reset();
        Analysis_Manager manager = BuildScene("");
        manager.StartRecording();
        // The recording is stopped while the dialog's answer is an empty line, so the folder must
        // stay empty.
        EngineHost.RunFrames(10);
        manager.StopRecording();
        EngineHost.RunFrames(5);

        Assert.Empty(Directory.GetFiles(_folder));
        Application.Quit();
        // After the cancelled export, the quit must complete within 1 s.
        Assert.True(EngineHost.RunUntilQuit(1f));
    }
}
