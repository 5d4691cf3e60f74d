/*
 * Runs the force-plate manager against simulated plates, driven by a control file whose path comes
 * from PLATES_CONTROL. Each test writes plate readings into that file through Plates and loads a
 * scene with the manager, adding the feedback and settings panels only when asked. It then steps
 * frames until the device reports the wanted state and checks weight, centre of pressure, size,
 * tare, connection loss, re-initialization or shutdown. The constructor resets the engine, sends
 * settings to a fresh temporary folder, clears the device settings singleton and writes default
 * readings of 10 on every sensor of both plates, with 2.0.0 firmware.
 */
using System;
using System.IO;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.StaticVR;
using Solvira.Device.Platform.Internal.UI;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The force plates on the simulated plates: run under stubs/plates/run-with-plates, which names
/// the simulator's control file in PLATES_CONTROL. Settings files go to a temporary folder.
/// </summary>
public class StaticVRTests
{
    /// <summary>
    /// Read once for the whole class; when it is unset, the constructor stops each test early with
    /// a clear message.
    /// </summary>
    private static readonly string Control = Environment.GetEnvironmentVariable("PLATES_CONTROL");

    /// <summary>
    /// These fields are assigned only when LoadScene builds the panels; tests that load without
    /// panels never use them.
    /// </summary>
    private Atom_StaticVRFeedback _feedback;
    private Atom_StaticVRSettings _settings;

    public StaticVRTests()
    {
        Assert.False(string.IsNullOrEmpty(Control), "PLATES_CONTROL is unset: run the tests under stubs/plates/run-with-plates");
        EngineHost.Reset();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("staticvr").FullName);
        DeviceSettings.Singleton = null;
        Plates("rest 300", "version L 2.0.0", "version R 2.0.0", "L 10 10 10 10", "R 10 10 10 10");
    }

    /// <summary>Rewrites the simulator's control file.</summary>
    private static void Plates(params string[] lines)
    {
        // Lines are joined with newlines, with one after the last, and 0.2 s of engine time runs
        // before the caller continues.
        File.WriteAllText(Control, string.Join("\n", lines) + "\n");
        EngineHost.RunFor(0.2f);
    }

    private void LoadScene(bool panels = false)
    {
        // The builder runs when the scene loads: the manager is created first, and the panels only
        // on request.
        EngineHost.RegisterScene("StaticVR", () =>
        {
            new GameObject("StaticVR_Manager").AddComponent<StaticVR_Manager>();
            if (panels)
            {
                _feedback = new GameObject("Feedback").AddComponent<Atom_StaticVRFeedback>();
                _feedback.WeightText = new GameObject("Weight").AddComponent<Text>();
                _feedback.cursorGlobal = new GameObject("Global").AddComponent<RectTransform>();
                _feedback.cursorLeft = new GameObject("Left").AddComponent<RectTransform>();
                _feedback.cursorRight = new GameObject("Right").AddComponent<RectTransform>();
                _feedback.TareButton = new GameObject("Tare").AddComponent<Button>();
                _feedback.Background = new GameObject("Background").AddComponent<Image>();
                _settings = new GameObject("Settings").AddComponent<Atom_StaticVRSettings>();
                _settings.SensitivityText = new GameObject("Sensitivity").AddComponent<Text>();
                _settings.Sensitivity = new GameObject("Slider").AddComponent<Slider>();
                // The slider runs from 10 to 300. The feedback test sets it to 200 and expects the
                // label Sensitivity: 200.00% and a centre of pressure twice as large.
                _settings.Sensitivity.minValue = 10;
                _settings.Sensitivity.maxValue = 300;
            }
        });
        EngineHost.LoadScene("StaticVR");
    }

    /// <summary>
    /// The state is read from the current device on every access, so it follows whichever device is
    /// in use.
    /// </summary>
    private static StaticVR_Manager.State State => StaticVR_Manager.CurrentForcePlateDevice.GetState();

    private static void RunUntil(StaticVR_Manager.State state, float timeout = 20f)
    {
        // The wait is bounded by wall-clock time, not frames, with 5 frames between checks. If
        // time runs out, the final assertion reports the state that was reached.
        DateTime end = DateTime.Now.AddSeconds(timeout);
        while (State != state && DateTime.Now < end)
        {
            EngineHost.RunFrames(5);
        }
        Assert.Equal(state, State);
    }

    private static void RunUntilRunning()
    {
        RunUntil(StaticVR_Manager.State.Running);
        // One more second of engine time runs after Running is reached, before any test reads
        // values.
        EngineHost.RunFor(1f);
    }

    [Fact]
    public void BothPlatesFoundGiveCoPAndWeightOfTheLoad()
    {
        // Left foot even, right foot heavier and leaning forward.
        Plates("L 5 5 5 5", "R 5 5 15 15");
        LoadScene();
        RunUntilRunning();

        Assert.True(StaticVR.IsFound());
        Assert.True(StaticVR.IsReady());
        Vector2 coP = StaticVR.GetCoP();
        // The right plate's heavier forward sensors pull the centre of pressure to the right and
        // forward, so both coordinates exceed 0.1.
        Assert.True(coP.x > 0.1f && coP.y > 0.1f, "CoP " + coP);
        Assert.True(StaticVR.GetRealCoP().x > 10f, "real CoP " + StaticVR.GetRealCoP());
        // Worked weight: the readings add up to 5 × 4 + 5 + 5 + 15 + 15 = 60.
        Assert.Equal(60f, StaticVR.GetWeight(), 2);
        Assert.Equal(new Vector2(215f + 277f, 360f), StaticVR.GetSize());
    }

    [Fact]
    public void V3FirmwareSelectsTheV3PlateModel()
    {
        // Version 3.0.0 firmware on both plates changes the reported size from the one the default
        // readings give.
        Plates("version L 3.0.0", "version R 3.0.0", "L 10 10 10 10", "R 10 10 10 10");
        LoadScene();
        RunUntilRunning();

        Assert.Equal(new Vector2(138f + 271.6f, 293f), StaticVR.GetSize());
    }

    [Fact]
    public void TareZeroesTheWeightAndIsReadBackAfterAReload()
    {
        LoadScene();
        RunUntilRunning();
        // The default readings of 10 on eight sensors add up to 80.
        Assert.Equal(80f, StaticVR.GetWeight(), 2);

        // After a tare, weight is measured from the saved baselines, so the same readings give 0.
        StaticVR_Manager.Tare();
        EngineHost.RunFor(0.2f);
        Assert.Equal(0f, StaticVR.GetWeight());
        Assert.Equal(310f * 4, DeviceSettings.Singleton.KFORCE.leftBaseline.GetTotalWeight(), 2);

        // A new start reads the saved baselines back.
        EngineHost.Reset();
        // A fresh engine and an empty singleton force the baselines to be read back from the saved
        // file. Only the last right sensor rises, from 10 to 22, so the weight is 22 - 10 = 12.
        DeviceSettings.Singleton = null;
        Plates("L 10 10 10 10", "R 10 10 10 22");
        LoadScene();
        RunUntilRunning();
        Assert.Equal(310f * 4, DeviceSettings.Singleton.KFORCE.rightBaseline.GetTotalWeight(), 2);
        Assert.Equal(12f, StaticVR.GetWeight(), 2);
    }

    [Fact]
    public void PlateThatStopsGoesToConnectionLostThenRunningAgain()
    {
        LoadScene();
        RunUntilRunning();

        // L off stops the left plate while the right one keeps sending. The device must report
        // ConnectionLost, not ready, with a weight of 0.
        Plates("L off", "R 10 10 10 10");
        RunUntil(StaticVR_Manager.State.ConnectionLost);
        Assert.False(StaticVR.IsReady());
        Assert.Equal(0f, StaticVR.GetWeight());

        // Restoring the left readings brings the device back to Running with the full 80.
        Plates("L 10 10 10 10", "R 10 10 10 10");
        RunUntilRunning();
        Assert.Equal(80f, StaticVR.GetWeight(), 2);
    }

    [Fact]
    public void QuitGoesThroughClosureBeforeTheProgramEnds()
    {
        LoadScene();
        RunUntilRunning();
        ForcePlateDevice_KFORCEPlates device = ForcePlateDevice_KFORCEPlates.Current;

        // Application.Quit only starts the shutdown. The device is in Closure after one frame, and
        // reaches Closed with both plates released once the program has ended within 5 s.
        Application.Quit();
        Assert.True(StaticVR_Manager.IsShutdownInProgress());
        EngineHost.RunFrames(1);
        Assert.Equal(StaticVR_Manager.State.Closure, device.GetState());

        Assert.True(EngineHost.RunUntilQuit(5f));
        Assert.Equal(StaticVR_Manager.State.Closed, device.GetState());
        Assert.Null(device.GetLeftPlatform());
        Assert.Null(device.GetRightPlatform());
    }

    [Fact]
    public void QuitIsAllowedBeforeActivateAndClosureEndsWithoutADevice()
    {
        // No scene is loaded here, so no device is current. A new device must still allow
        // quitting, and a closure state must enter and exit with no device to close.
        Assert.Null(StaticVR_Manager.CurrentForcePlateDevice);
        Assert.True(new ForcePlateDevice_KFORCEPlates().QuitAllowed());

        StaticVRState_Closure closure = new StaticVRState_Closure();
        closure.Enter();
        closure.Exit();
    }

    [Fact]
    public void InitializeAgainClosesThePlatesAndFindsThemAgain()
    {
        LoadScene();
        RunUntilRunning();
        ForcePlateDevice_KFORCEPlates device = ForcePlateDevice_KFORCEPlates.Current;
        KFORCEPlate left = device.GetLeftPlatform();
        KFORCEPlate right = device.GetRightPlatform();

        // Initialize on a running device drops both serial ports at once; the manager then passes
        // through ConnectionLost before finding the plates again.
        device.Initialize();
        Assert.Null(left.GetSerialPort());
        Assert.Null(right.GetSerialPort());

        RunUntil(StaticVR_Manager.State.ConnectionLost);
        RunUntilRunning();
        Assert.Equal(80f, StaticVR.GetWeight(), 2);
    }

    [Fact]
    public void QuitWithAPlateLostClosesTheOtherPlateAndTheProgramEnds()
    {
        LoadScene();
        RunUntilRunning();
        ForcePlateDevice_KFORCEPlates device = ForcePlateDevice_KFORCEPlates.Current;
        // With the left plate off, the right plate is still held; quitting must release it too,
        // and the program must still end.
        Plates("L off", "R 10 10 10 10");
        RunUntil(StaticVR_Manager.State.ConnectionLost);
        Assert.NotNull(device.GetRightPlatform());

        Application.Quit();
        Assert.True(EngineHost.RunUntilQuit(5f));
        Assert.Null(device.GetRightPlatform());
    }

    [Fact]
    public void FeedbackPanelShowsWeightAndCursorsAndSettingsSetTheSensitivity()
    {
        // Left foot leaning right, right foot leaning forward.
        Plates("L 5 15 15 5", "R 5 5 15 15");
        // The left foot puts its weight on the middle sensors, the right foot on the last two.
        LoadScene(panels: true);
        RunUntilRunning();
        // Extra time after Running lets the panel update its texts and cursors before they are
        // read.
        EngineHost.RunFor(0.6f);

        Assert.Equal("Weight: 80.00 kg", _feedback.WeightText.text);
        // Cursor positions are anchors from 0 to 1, with 0.5 at the centre. The left foot leaning
        // right moves its cursor to x 0.75, and the right foot leaning forward moves its cursor to
        // y 0.75.
        Assert.Equal(new Vector2(0.75f, 0.5f), _feedback.cursorLeft.anchorMin);
        Assert.Equal(new Vector2(0.5f, 0.75f), _feedback.cursorRight.anchorMin);
        Vector2 global = _feedback.cursorGlobal.anchorMin;
        Assert.True(global.x > 0.5f && global.y > 0.5f, "global cursor " + global);
        Vector2 coP = StaticVR.GetCoP();

        _settings.Sensitivity.value = 200;
        EngineHost.RunFrames(2);
        Assert.Equal("Sensitivity: 200.00%", _settings.SensitivityText.text);
        // Setting the sensitivity to 200 doubles both coordinates compared with the values read
        // before.
        Assert.Equal(coP.x * 2f, StaticVR.GetCoP().x, 3);
        Assert.Equal(coP.y * 2f, StaticVR.GetCoP().y, 3);

        // Clicking Tare must bring the displayed weight to 0.00 kg within 0.7 s.
        _feedback.TareButton.onClick.Invoke();
        EngineHost.RunFor(0.7f);
        Assert.Equal("Weight: 0.00 kg", _feedback.WeightText.text);
    }
}
