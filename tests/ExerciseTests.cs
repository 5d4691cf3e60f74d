/*
 * These tests drive the exercise manager through its session modes on a simulated motion platform
 * and read back the platform's pitch and roll, the score and the timer. Session fills Variables,
 * adds the manager, readies the platform and starts the session. Plates writes a load into the
 * plates simulator's control file and waits for the balance device to report ready. The last test
 * assembles the exercise screen from bare UI components and wires its toggles by hand. Add and
 * ReadyPlatform come from the static import of MotionVRTests.
 */
using System;
using System.IO;
using System.Linq;
using MotionPlatform;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static MotionVRTests;

public class ExerciseTests
{
    /// <summary>
    /// The exercise scene on a ready platform: tilt angle 12°, the given directions enabled with
    /// their angle (-1: none), play pressed.
    /// </summary>
    private static ExerciceManager Session(Variables.Mode mode, float tilt, float sustain, float pause, float angle, params int[] enabled)
    {
        // A Variables already there, as the menu scene leaves it, keeps its settings.
        Add<Variables>("Variables");
        Variables variables = Variables.instance;
        variables.mode = mode;
        variables.tiltAngle = 12;
        variables.tiltDuration = tilt;
        variables.sustainDuration = sustain;
        variables.pauseDuration = pause;
        // There are ten directions, indexed 0 to 9. Each gets the same angle cap, but only the
        // indices listed in enabled are switched on. For example, enabled {4} with angle 6 turns
        // on direction 4 alone, capped at 6°.
        variables.directions = Enumerable.Range(0, 10).Select(i => new Variables.Direction { enabled = enabled.Contains(i), angle = angle }).ToArray();
        ExerciceManager exercice = Add<ExerciceManager>("ExerciceManager");
        // A fresh event is assigned here; the timer test later adds its listener to it.
        exercice.OnTimerEnds = new UnityEvent();
        // The platform is readied before IsStarted is set, so the session begins on a ready
        // device.
        ReadyPlatform();
        exercice.IsStarted = true;
        return exercice;
    }

    private static float Pitch()
    {
        return MotionPlatformDevice.Find().PitchDegrees;
    }

    /// <summary>
    /// The simulated plates under the given load, and a StaticVR manager run until they are ready.
    /// Needs the plates simulator: run under stubs/plates/run-with-plates.
    /// </summary>
    private static string Plates(string load)
    {
        // When the variable is unset this is null, and the write below throws.
        string control = Environment.GetEnvironmentVariable("PLATES_CONTROL");
        // The file holds one line per plate, L and R, each with four values.
        File.WriteAllText(control, load);
        Add<StaticVR_Manager>("StaticVR_Manager");
        // Polling runs for at most 60 half-second steps, about 30 simulated seconds. The loop also
        // returns when the device never gets ready, so a missing simulator shows up as a failed
        // assertion later.
        for (int i = 0; i < 60 && !StaticVR.IsReady(); i++)
        {
            EngineHost.RunFor(0.5f);
        }
        return control;
    }

    [Fact]
    public void TiltCycleTiltsSustainsReturnsAndPauses()
    {
        EngineHost.Reset();
        // Rear capped at 6°: half the amplitude, pitch down.
        Session(Variables.Mode.Tilt, 1, 1, 1, 6, 4);

        EngineHost.RunFor(0.5f);
        Assert.InRange(Pitch(), -4f, -2f);
        EngineHost.RunFor(1f);
        Assert.Equal(-6f, Pitch(), 3);
        EngineHost.RunFor(1f);
        Assert.InRange(Pitch(), -4f, -2f);
        EngineHost.RunFor(1f);
        Assert.Equal(0f, Pitch(), 3);
    }

    [Fact]
    public void ScoreCountsOnlyTheTimeTheCoPStaysNearTheCentre()
    {
        EngineHost.Reset();
        // All eight values are equal, which is the centred load.
        const string centred = "L 8.75 8.75 8.75 8.75\nR 8.75 8.75 8.75 8.75\n";
        string control = Plates(centred);
        // Flexible mode with no direction enabled and no angle cap.
        ExerciceManager exercice = Session(Variables.Mode.Flexible, 1, 1, 1, -1);

        EngineHost.RunFor(2f);
        Assert.Equal(100f, exercice.GetScore());
        // The patient leans forward: the platform follows, and the time counts as out.
        File.WriteAllText(control, "L 3 3 14.5 14.5\nR 3 3 14.5 14.5\n");
        EngineHost.RunFor(2f);
        // No frame runs after the restore, so the pitch checked below still reflects the lean.
        File.WriteAllText(control, centred);
        Assert.InRange(exercice.GetScore(), 30f, 80f);
        // The pitch is expected to equal the 12° tilt angle times the flexible-mode CoP's y. Being
        // above 6° means y is above 0.5.
        Assert.Equal(12f * StaticVR_Manager.GetFlexibleModeCoP().y, Pitch(), 1);
        Assert.True(Pitch() > 6f);
    }

    [Fact]
    public void FlexibleModeClickedInTheMenuShapesTheImpulsionFollow()
    {
        EngineHost.Reset();
        UIManager_Menu menu = MenuTests.Menu();
        // The menu's listener passes this toggle's index to SetFlexibleMode; the frames after it
        // let the change reach Variables.
        menu.togglesFlexibleMode[(int)Variables.FlexibleMode.Anteroposterior].isOn = true;
        EngineHost.RunFrames(2);
        Assert.Equal(Variables.FlexibleMode.Anteroposterior, Variables.instance.flexibleMode);

        // Right foot heavier and leaning forward: the impulse's follow phase keeps only the
        // forward lean.
        Plates("L 5 5 5 5\nR 5 5 15 15\n");
        // A 5 s impulse keeps the 2 s run below inside a single impulse.
        Variables.instance.impulsionDuration = 5;
        Session(Variables.Mode.Impulsion, 1, 1, 1, -1, 0);
        EngineHost.RunFor(2f);
        Assert.True(Pitch() > 1f);
        // A factor of 0.9 applies in the follow phase. Roll stays at zero, so the sideways part of
        // the heavier right foot does not reach the platform.
        Assert.Equal(0.9f * 12f * StaticVR_Manager.GetFlexibleModeCoP().y, Pitch(), 1);
        Assert.Equal(0f, MotionPlatformDevice.Find().RollDegrees, 3);
    }

    [Fact]
    public void ImpulsionCycleRampsFromTheTiltTheLastOneEndedOn()
    {
        EngineHost.Reset();
        // No plates: the CoP is zero. Front, Right and Rear, each a full 12° tilt.
        Add<Variables>("Variables").impulsionDuration = 2;
        Session(Variables.Mode.Impulsion, 1, 1, 1, -1, 0, 2, 4);
        EngineHost.RunFor(2.1f);
        MotionPlatformDevice platform = MotionPlatformDevice.Find();
        // At 2.1 s the first 2 s impulse is over. A combined tilt of 7° to 12° shows that the next
        // ramp starts from the tilt the last impulse ended on, not from level.
        Assert.InRange(Mathf.Abs(platform.PitchDegrees) + Mathf.Abs(platform.RollDegrees), 7f, 12f);
    }

    [Fact]
    public void LimitedSessionEndsOnItsTimer()
    {
        EngineHost.Reset();
        ExerciceManager exercice = Session(Variables.Mode.Tilt, 1, 1, 1, -1, 0);
        // These are set after the session starts but before any frame runs.
        Variables.instance.limitedDuration = true;
        Variables.instance.sessionDuration = 1;
        bool ended = false;
        exercice.OnTimerEnds.AddListener(() => ended = true);

        EngineHost.RunFor(1.5f);
        Assert.True(ended);
        Assert.False(exercice.enabled);
        // The manager disables itself, so the elapsed time stops near 1 s instead of reaching the
        // full 1.5 s run.
        Assert.InRange(exercice.timeElapsed, 1f, 1.1f);
    }

    [Fact]
    public void StopEasesThePlatformBackToLevel()
    {
        EngineHost.Reset();
        // Direction 0 uncapped, a 0.5 s tilt and a 10 s sustain: at 1 s the platform holds the
        // full +12°.
        ExerciceManager exercice = Session(Variables.Mode.Tilt, 0.5f, 10, 1, -1, 0);
        EngineHost.RunFor(1f);
        Assert.Equal(12f, Pitch(), 3);

        exercice.Stop();
        EngineHost.RunFor(1.5f);
        // 1.5 s after Stop the pitch is about halfway back; by 3.5 s it is level and the session
        // reports stopped.
        Assert.InRange(Pitch(), 4.5f, 7.5f);
        EngineHost.RunFor(2f);
        Assert.Equal(0f, Pitch(), 3);
        Assert.False(exercice.IsStarted);
    }

    [Fact]
    public void AxisPresetOnTheExerciseScreenEnablesTheFourAxes()
    {
        EngineHost.Reset();
        // The data folder and language that the launcher passes.
        LocalSettings.Singleton = new LocalSettings { paths = { solviraData = Path.Combine(AppContext.BaseDirectory, "SolviraData") } };
        CommonSettings.Singleton = new CommonSettings();
        GPv3.Initialize(true);
        // All ten directions start enabled. IsStarted is then cleared so the screen opens on a
        // stopped session.
        ExerciceManager exercice = Session(Variables.Mode.Tilt, 1, 1, 1, -1, Enumerable.Range(0, 10).ToArray());
        exercice.IsStarted = false;
        UIManager_Exercice screen = Add<UIManager_Exercice>("Screen");
        screen.exerciceManager = exercice;
        // The array sizes follow the screen's indexing: 10 directions, 4 movements, 2 usages, 4
        // flexible modes, 4 tilt and 3 impulsion progress bars, and 2 play/pause buttons.
        screen.toggleDirections = Many<Toggle>(10);
        screen.valuesDirections = Many<InputField>(10);
        screen.togglesMovement = Many<Toggle>(4);
        screen.togglesUsage = Many<Toggle>(2);
        screen.sliderTiltAngle = Add<SolviraDevelopment.Parameters.SliderBlock>("Angle");
        screen.sliderTiltAngle.slider = Add<Slider>("Angle");
        screen.sliderTiltAngle.slider.maxValue = 12;
        screen.sliderTiltDuration = Range();
        screen.sliderMaintienDuration = Range();
        screen.sliderPauseDuration = Range();
        screen.sliderImpulsionDuration = Range();
        screen.togglesFlexibleModeContainer = new GameObject("FlexibleModes");
        screen.togglesFlexibleMode = Many<Toggle>(4);
        screen.placeholderTop = Add<Text>("Top");
        screen.placeholderBottom = Add<Text>("Bottom");
        screen.tiltProgression = Many<Slider>(4);
        screen.impulsionProgression = Many<Slider>(3);
        screen.slidersTiltProgressionContainer = new GameObject("TiltProgression");
        screen.slidersImplusionProgressionContainer = new GameObject("ImpulsionProgression");
        screen.showRoom_current = Room();
        screen.showRoom_next = Room();
        screen.ghost_Movement = Add<Dropdown>("Movement");
        // Four empty options give the movement dropdown one entry for each movement index.
        screen.ghost_Movement.options.AddRange(Enumerable.Range(0, 4).Select(i => new Dropdown.OptionData()));
        screen.ghost_Usage = Add<Dropdown>("Usage");
        screen.toggleSwayReferencedVision = Add<Toggle>("Sway");
        screen.randomDurationsToggle = Add<Toggle>("Random");
        screen.environementPivot = new GameObject("Environment").transform;
        screen.ballFeedback = new GameObject("Ball");
        screen.CameraPivot = new GameObject("Camera").transform;
        screen.disabledInFlexibleMode = new GameObject[0];
        screen.playPauseButtons = Many<Button>(2);
        screen.exerciceMode = Add<Dropdown>("Mode");
        screen.scoreValue = Add<Text>("Score");
        screen.durationLabel = Add<Text>("DurationLabel");
        screen.durationValue = Add<Text>("Duration");
        for (int i = 0; i < 4; i++)
        {
            // The loop variable is copied per pass. A lambda capturing i itself would see its
            // value after the loop ends (4) in every listener.
            int index = i;
            // A movement is applied only when its toggle turns on. Turning the other toggles off
            // has no effect.
            screen.togglesMovement[i].onValueChanged.AddListener(on => { if (on) screen.SetMovement(index); });
        }
        for (int i = 0; i < 10; i++)
        {
            int index = i;
            screen.toggleDirections[i].onValueChanged.AddListener(_ => screen.SetDirectionEnabled(index));
        }
        EngineHost.RunFrames(2);

        screen.togglesMovement[(int)Variables.Movements.Axis].isOn = true;
        EngineHost.RunFrames(2);
        // The Axis preset enables directions 0, 2, 4 and 6, both in Variables and on the toggles.
        bool[] axes = { true, false, true, false, true, false, true, false, false, false };
        Assert.Equal(Variables.Movements.Axis, Variables.instance.movements);
        Assert.Equal(axes, Variables.instance.directions.Select(d => d.enabled));
        Assert.Equal(axes, screen.toggleDirections.Select(t => t.isOn));
        // The session picks its next direction among those, and the preview shows it.
        Assert.Contains(exercice.currentPosition, new[] { ExerciceManager.Position.Front, ExerciceManager.Position.Right, ExerciceManager.Position.Rear, ExerciceManager.Position.Left });
        // The arrow is picked by the position's enum value, so Room builds more arrows than there
        // are directions.
        Assert.True(screen.showRoom_current.DirectionnalArrows[(int)exercice.currentPosition].activeSelf);

        // A movement stored elsewhere is only shown: its preset does not replace the directions.
        Variables.instance.movements = Variables.Movements.Tilt;
        // After these frames the toggle follows the stored movement, but the directions keep the
        // Axis pattern.
        EngineHost.RunFrames(2);
        Assert.True(screen.togglesMovement[(int)Variables.Movements.Tilt].isOn);
        Assert.Equal(axes, Variables.instance.directions.Select(d => d.enabled));
    }

    private static T[] Many<T>(int count) where T : Component
    {
        // Each component is named by its type plus its index, for example Toggle0 to Toggle9.
        return Enumerable.Range(0, count).Select(i => Add<T>(typeof(T).Name + i)).ToArray();
    }

    private static MinMaxSlider Range()
    {
        MinMaxSlider range = Add<MinMaxSlider>("Range");
        range.sliderMin = Add<Slider>("Min");
        range.sliderMax = Add<Slider>("Max");
        range.label = Add<Text>("Label");
        return range;
    }

    private static ShowRoom Room()
    {
        ShowRoom room = Add<ShowRoom>("ShowRoom");
        room.plateBonePivot = new GameObject("Plate").transform;
        // Eleven arrows, one more than the ten directions, so any position value used as an index
        // has an arrow.
        room.DirectionnalArrows = Enumerable.Range(0, 11).Select(i => new GameObject("Arrow" + i)).ToArray();
        return room;
    }
}
