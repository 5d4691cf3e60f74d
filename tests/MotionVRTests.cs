/*
 * Drives the motion platform through its manager and panels inside a simulated engine host, then
 * checks the pose the simulated device ends up in. ReadyPlatform plugs the device in and steps
 * frames until MotionVR reports ready. The settings, state and frequency tests build their panels
 * from bare components before the first frame runs. The device's Plugged flag is static and
 * shared, so each test sets it itself after EngineHost.Reset clears the scene left by an earlier
 * test.
 */
using System.Linq;
using MotionPlatform;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class MotionVRTests
{
    /// <summary>
    /// Each call makes its own GameObject, so a Text and a Slider given the same name, such as the
    /// two called Rear, are two separate objects and not two components on one object.
    /// </summary>
    internal static T Add<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>
    /// A manager with the platform plugged in, run until the platform is ready.
    /// </summary>
    internal static MotionVR_Manager ReadyPlatform()
    {
        // The plug flag is set before the manager exists. Readiness is then polled for at most 20
        // frames, and the assertion fails the test rather than return a manager that never became
        // ready.
        MotionPlatformDevice.Plugged = true;
        MotionVR_Manager manager = Add<MotionVR_Manager>("MotionVR_Manager");
        for (int i = 0; i < 20 && !MotionVR.IsReady(); i++)
        {
            EngineHost.RunFrames(1);
        }
        Assert.True(MotionVR.IsReady());
        return manager;
    }

    /// <summary>
    /// Reads back the pose the simulated device holds and compares each axis to three decimal
    /// places: pitch and roll in degrees, heave in millimetres.
    /// </summary>
    private static void AssertPose(float pitch, float roll, float heave)
    {
        MotionPlatformDevice platform = MotionPlatformDevice.Find();
        Assert.Equal(pitch, platform.PitchDegrees, 3);
        Assert.Equal(roll, platform.RollDegrees, 3);
        Assert.Equal(heave, platform.HeaveMillimetres, 3);
    }

    [Fact]
    public void FactorsSetOnTheSettingsPanelScaleWhatReachesThePlatform()
    {
        EngineHost.Reset();
        Add<StaticVR_Manager>("StaticVR_Manager").usage = Usage.Disabled;
        ReadyPlatform();
        Atom_MotionVRSettings panel = Add<Atom_MotionVRSettings>("Settings");
        panel.Cursor = Add<RectTransform>("Cursor");
        panel.AllFactorsFeedback = Add<UILineRenderer>("Outline");
        panel.RearText = Add<Text>("Rear");
        panel.RearSlider = Add<Slider>("Rear");
        panel.FrontText = Add<Text>("Front");
        panel.FrontSlider = Add<Slider>("Front");
        panel.LeftText = Add<Text>("Left");
        panel.LeftSlider = Add<Slider>("Left");
        panel.RightText = Add<Text>("Right");
        panel.RightSlider = Add<Slider>("Right");
        panel.BottomText = Add<Text>("Bottom");
        panel.BottomSlider = Add<Slider>("Bottom");
        panel.TopText = Add<Text>("Top");
        panel.TopSlider = Add<Slider>("Top");
        panel.ManualControlToggle = Add<Toggle>("Manual");
        panel.FlexibleModeToggle = Add<Toggle>("Flexible");
        panel.FlexibleModeSettings = new GameObject("FlexibleSettings");
        panel.FlexibleModeSmoothnessText = Add<Text>("Smoothness");
        panel.FlexibleModeSmoothnessSlider = Add<Slider>("Smoothness");
        // The smoothness slider gets a Fill Area child holding a Fill image, built before the
        // first frame so the hierarchy is already in place when the panel first runs.
        Transform fillArea = new GameObject("Fill Area").transform;
        fillArea.SetParent(panel.FlexibleModeSmoothnessSlider.transform);
        Add<Image>("Fill").transform.SetParent(fillArea);
        // One frame lets the panel run with every reference assigned; the slider changes below
        // come after it.
        EngineHost.RunFrames(1);

        // The therapist lowers the rear, left and bottom factors.
        panel.RearSlider.value = 0.5f;
        panel.LeftSlider.value = 0.25f;
        panel.BottomSlider.value = 0.2f;
        EngineHost.RunFrames(1);
        // The outline's rear half-axis follows: 0.5 maps to 0.25.
        Assert.Equal(0.25f, panel.AllFactorsFeedback.Points.Min(p => p.y), 2);

        // Worked example with the factors above: pitch -1 × 0.5 × 12 = -6 degrees from the rear
        // factor, roll -1 × 0.25 × 12 = -3 from the left factor, and heave -1 × 0.2 × 75 = -15 mm
        // from the bottom factor. GetModifiers then returns the scaled roll of -0.25, not the -1
        // that was sent.
        MotionVR.SendModifiers(new LogicalModifiers(-1, -1, -1));
        AssertPose(-6, -3, -15);
        Assert.Equal(-0.25f, MotionVR.GetModifiers().Roll);
        // Positive values go through the front, right and top factors, which were left at 1, so
        // 0.5 gives half of the full travel: 6, 6 and 37.5.
        MotionVR.SendModifiers(new LogicalModifiers(0.5f, 0.5f, 0.5f));
        AssertPose(6, 6, 37.5f);
        // SendRawModifiers bypasses the factors, so -1 reaches the full -12, -12 and -75, and
        // GetModifiers then reports the raw -1.
        MotionVR.SendRawModifiers(new LogicalModifiers(-1, -1, -1));
        AssertPose(-12, -12, -75);
        Assert.Equal(-1f, MotionVR.GetModifiers().Pitch);

        // On quit the platform is brought back to level first; meanwhile nothing else is sent.
        Application.Quit();
        Assert.True(MotionVR_Manager.IsShutdownInProgress());
        // This command is sent while shutdown is in progress; the pitch staying negative shows it
        // never reached the device.
        MotionVR.SendRawModifiers(new LogicalModifiers(1, 1, 1));
        Assert.True(MotionPlatformDevice.Find().PitchDegrees < 0);
        // The quit has to complete within 5 seconds, after which the device must be level on every
        // axis.
        Assert.True(EngineHost.RunUntilQuit(5));
        AssertPose(0, 0, 0);
    }

    [Fact]
    public void StatePanelShowsTheSearchTheConnectionAndItsLoss()
    {
        EngineHost.Reset();
        // Starting unplugged with Optionnal usage keeps the manager searching, so after 3 frames
        // the panel shows Searching together with the Retry button.
        MotionPlatformDevice.Plugged = false;
        Add<MotionVR_Manager>("MotionVR_Manager").usage = Usage.Optionnal;
        Atom_MotionVRState panel = Add<Atom_MotionVRState>("State");
        panel.Connected = new GameObject("Connected");
        panel.Searching = new GameObject("Searching");
        panel.Disconnected = new GameObject("Disconnected");
        panel.Initialization = new GameObject("Initialization");
        panel.RetryButton = Add<Button>("Retry");

        EngineHost.RunFrames(3);
        Assert.True(panel.Searching.activeSelf);
        Assert.False(panel.Connected.activeSelf || panel.Disconnected.activeSelf);
        Assert.True(panel.RetryButton.gameObject.activeSelf);

        MotionPlatformDevice.Plugged = true;
        EngineHost.RunFrames(3);
        Assert.True(panel.Connected.activeSelf);
        // Once connected, the searching, lost and initialization objects must all be hidden.
        Assert.False(panel.Searching.activeSelf || panel.Disconnected.activeSelf || panel.Initialization.activeSelf);

        MotionPlatformDevice.Plugged = false;
        // Unplugging sends the panel back to Searching within 2 frames.
        EngineHost.RunFrames(2);
        Assert.True(panel.Searching.activeSelf);
        Assert.False(panel.Connected.activeSelf);
        // Plugged is static, so it is set back to true for the tests that follow.
        MotionPlatformDevice.Plugged = true;
    }

    [Fact]
    public void FrequencyTestAlternatesTheTwoModifiersAtItsStep()
    {
        EngineHost.Reset();
        ReadyPlatform();
        FrequencyTest test = Add<FrequencyTest>("FrequencyTest");
        test.frequencyText = Add<Text>("Frequency");
        test.frequencySlider = Add<Slider>("Frequency");
        test.timeSlider = Add<Slider>("Time");
        test.frequencyRange = new Vector2(0.5f, 3f);
        test.movementDropdown = Add<Dropdown>("Movement");
        for (int i = 0; i < 4; i++)
        {
            test.movementDropdown.options.Add(new Dropdown.OptionData("movement " + i));
        }
        // Option 1 of four placeholder entries is chosen; the expected poses below move roll only.
        test.movementDropdown.value = 1;
        EngineHost.RunFrames(1);

        // Slider at 0: steps of 0.5 s, right then left.
        test.ChangeFrequency(0f);
        test.OnStart();
        float[] expected = { 12, -12, 12 };
        // Running 0.25 s first means each check falls halfway through a 0.5 s step, at 0.25, 0.75
        // and 1.25 s, away from the moments the modifier switches.
        EngineHost.RunFor(0.25f);
        foreach (float roll in expected)
        {
            AssertPose(0, roll, 0);
            EngineHost.RunFor(0.5f);
        }
    }
}
