/*
 * Tests the parameter UI blocks against a small data folder written to a temporary folder:
 * parameters TILT, MIN, MAX, SOUND and LEVEL, a SCORE result and French translations, each file
 * encrypted. The constructor installs local and common settings pointing at that folder with
 * language fr, then initializes GPv3. It loads a scene whose Build method creates every block from
 * bare components, and runs two frames so the blocks can set themselves up. Tests change controls
 * or call GPv3, then compare stored values with the texts gathered by Texts. Dispose clears the
 * two settings singletons.
 */
using System.IO;
using System.Linq;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;
using Solvira.Utility.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The parameter UI blocks (issue 9), in a scene over a French data folder written to a temporary folder.
/// </summary>
public class UiTests : System.IDisposable
{
    /// <summary>
    /// Blocks kept from Build so each test can reach the controls beneath them.
    /// </summary>
    private SliderBlock _tilt;
    private MinMaxSliderBlock _range;
    private ToggleBlock _sound;
    private DropdownBlock _level;
    private ResultBlock _score;
    private ButtonBlock _button;
    private Localization _localization;
    private StartPauseStopButtons _buttons;
    private QuitButton _quit;

    public UiTests()
    {
        EngineHost.Reset();
        string data = Directory.CreateTempSubdirectory("ui").FullName;
        Directory.CreateDirectory(data + "/translations");
        // Every file goes through Encryption before it is written. TILT has a step of 0.5, MIN and
        // MAX share 0 to 10 in whole steps, and LEVEL has two options whose labels come from the
        // translation file.
        File.WriteAllText(data + "/params.json", Encryption.Encrypt("""
            { "TILT": {"type": "float", "default": 2.5, "min": 0, "max": 10, "step": 0.5, "unit": "°"},
              "MIN": {"type": "int", "min": 0, "max": 10, "step": 1, "unit": "s"},
              "MAX": {"type": "int", "min": 0, "max": 10, "step": 1, "unit": "s"},
              "SOUND": {"type": "bool"}, "LEVEL": {"type": "int", "options": {"easy": "", "hard": ""}} }
            """));
        // The stored value of 2 is what the score block shows before any result is set.
        File.WriteAllText(data + "/results.json", Encryption.Encrypt("""{ "SCORE": { "type": "float", "default": 0, "value": 2, "unit": " pts" } }"""));
        // Keys map to the French texts the assertions expect; go is the term the button block uses
        // for its label.
        File.WriteAllText(data + "/translations/fr.js", Encryption.Encrypt("""
            var translations = { TILT: "Inclinaison", MIN: "Durée", SOUND: "Son", LEVEL: "Niveau",
                easy: "Facile", hard: "Difficile", SCORE: "Score", go: "Valider" }
            """));
        LocalSettings.Singleton = new LocalSettings { paths = { solviraData = data } };
        CommonSettings.Singleton = new CommonSettings { localization = { language = "fr" } };
        GPv3.Initialize(true);
        EngineHost.RegisterScene("Ui", Build);
        EngineHost.LoadScene("Ui");
        EngineHost.RunFrames(2);
    }

    public void Dispose()
    {
        LocalSettings.Singleton = null;
        CommonSettings.Singleton = null;
    }

    internal static T Ui<T>(string name, Component parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        // A null parent places the object at the scene root.
        go.transform.SetParent(parent?.transform);
        return go.AddComponent<T>();
    }

    /// <summary>A block with its label text first.</summary>
    private static T Block<T>(string name) where T : Component
    {
        T block = Ui<T>(name);
        // The label is the first child, so Texts lists it before the value text.
        Ui<Text>("label", block);
        return block;
    }

    /// <summary>A slider with its fill image and its value text.</summary>
    private static void Slider(string name, Component parent)
    {
        Slider slider = Ui<Slider>(name, parent);
        // The fill image and the value text are both children of the slider itself.
        slider.fillRect = Ui<Image>("fill", slider).rectTransform;
        Ui<Text>("value", slider);
    }

    private static Button Button(string name, Component parent)
    {
        Button button = Ui<Button>(name, parent);
        button.gameObject.AddComponent<RectTransform>();
        Ui<Text>("label", button);
        return button;
    }

    private void Build()
    {
        _tilt = Block<SliderBlock>("tilt");
        _tilt.parameterKey = "TILT";
        Slider("slider", _tilt);
        // With MIN and MAX both ranging 0 to 10 and a minimal distance of 2, moving the minimum to
        // 10 stores 10 - 2 = 8 and pushes MAX to 10.
        _range = Block<MinMaxSliderBlock>("range");
        (_range.min_parameterKey, _range.max_parameterKey, _range.minimalDistance) = ("MIN", "MAX", 2);
        Slider("min", _range);
        Slider("max", _range);
        _sound = Block<ToggleBlock>("sound");
        _sound.parameterKey = "SOUND";
        Ui<Toggle>("toggle", _sound);
        _level = Block<DropdownBlock>("level");
        _level.parameterKey = "LEVEL";
        Ui<Dropdown>("dropdown", _level);
        _score = Block<ResultBlock>("score");
        _score.resultKey = "SCORE";
        Ui<Text>("value", _score);
        _button = Ui<ButtonBlock>("button");
        _button.labelTerm = "go";
        Button("button", _button);
        _localization = Ui<Localization>("localization");
        _localization.term = "SOUND";
        // Three different text components sit under one Localization object; the result test
        // expects all three to receive the same translation.
        Ui<TextMeshPro>("tmp", _localization);
        Ui<Text>("text", _localization);
        Ui<TextMesh>("mesh", _localization);
        _buttons = Ui<StartPauseStopButtons>("buttons");
        // With the stop button displayed, the started state shows both pause and stop.
        _buttons.displayStopButton = true;
        (_buttons.start, _buttons.pause, _buttons.stop) = (Button("start", _buttons), Button("pause", _buttons), Button("stop", _buttons));
        _quit = Ui<QuitButton>("quit");
        _quit.quit = Button("quit", _quit);
    }

    /// <summary>
    /// The true argument includes inactive objects, so hidden texts are listed too, in hierarchy
    /// order.
    /// </summary>
    private static string[] Texts(Component block) => block.GetComponentsInChildren<Text>(true).Select(t => t.text).ToArray();

    [Fact]
    public void InputBlocksStoreTheClampedTypedValueAndShowIt()
    {
        bool heard = false;
        // The listener stores the value it receives, so heard is true only if the event fired with
        // true.
        _sound.OnValueChanged.AddListener(value => heard = value);
        Dropdown dropdown = _level.GetComponentInChildren<Dropdown>();
        // Option labels are the translated texts of the option keys, in the order they appear in
        // params.json.
        Assert.Equal(new[] { "Facile", "Difficile" }, dropdown.options.Select(o => o.text));
        // The value text joins the default of 2.5 with the unit °.
        Assert.Equal(new[] { "Inclinaison", "2.5°" }, Texts(_tilt));

        // The slider counts half steps: 15 is 7.5.
        _tilt.GetComponentInChildren<Slider>().value = 15;
        // The minimum stops the distance below the top, and pushes the maximum there.
        _range.GetComponentInChildren<Slider>().value = 10;
        // Each control is changed before the single frame below, and all of these changes are
        // checked together.
        _sound.GetComponentInChildren<Toggle>().isOn = true;
        dropdown.value = 1;
        EngineHost.RunFrames(1);

        // Worked values: TILT at 15 half steps gives 7.5, MIN is clamped from 10 to 8, MAX is
        // pushed to 10, SOUND is true and LEVEL stores option index 1.
        Assert.Equal(new object[] { 7.5f, 8, 10, true, 1 }, new[] { "TILT", "MIN", "MAX", "SOUND", "LEVEL" }.Select(k => GPv3.GetParameterConstraint(k).value));
        Assert.True(heard && _sound.GetComponentInChildren<Toggle>().isOn && dropdown.value == 1);
        // The toggle and dropdown blocks contribute only their labels to this list.
        Assert.Equal(new[] { "Inclinaison", "7.5°", "Durée", "8s", "10s", "Son", "Niveau" },
            new Component[] { _tilt, _range, _sound, _level }.SelectMany(Texts));
    }

    [Fact]
    public void ResultButtonAndLocalizationShowTheirTexts()
    {
        // The value stored in results.json is shown before any result is set.
        Assert.Equal(new[] { "Score", "2.0 pts" }, Texts(_score));
        GPv3.SetResult("SCORE", 12.34f);
        // The result is read back both as a typed value and through the result tuples.
        Assert.Equal((12.34f, 12.34f), (GPv3.GetResult<float>("SCORE"), GPv3.GetResultTuples()["SCORE"]));
        int clicks = 0;
        _button.OnClick.AddListener(() => clicks++);
        _button.GetComponentInChildren<Button>().onClick.Invoke();
        EngineHost.RunFrames(1);

        // The value is shown with one decimal, so 12.34 becomes 12.3, followed by the unit.
        Assert.Equal(new[] { "Score", "12.3 pts" }, Texts(_score));
        Assert.Equal(1, clicks);
        Assert.Equal(new[] { "Valider" }, Texts(_button));
        // The launcher's link coming up applies the translation again.
        _localization.GetComponentInChildren<TextMesh>().text = "";
        // One text is cleared first to show that the event writes it again.
        Communication.OnInitialization.Invoke();
        Assert.Equal(("Son", "Son", "Son"), (_localization.GetComponentInChildren<TextMesh>().text,
            _localization.GetComponentInChildren<TextMeshPro>().text, _localization.GetComponentInChildren<Text>().text));
    }

    [Fact]
    public void StartPauseStopButtonsShowTheButtonsOfTheirState()
    {
        string events = "";
        _buttons.OnStart.AddListener(() => events += "start ");
        _buttons.OnPause.AddListener(() => events += "pause ");
        _buttons.OnStop.AddListener(() => events += "stop");
        // Local function that builds a state line: the three flags, followed by the names of the
        // buttons that are currently active.
        string State() => $"{_buttons.isStarted} {_buttons.isPaused} {_buttons.isStopped}: "
            + string.Join(",", new[] { _buttons.start, _buttons.pause, _buttons.stop }.Where(b => b.gameObject.activeSelf).Select(b => b.name));
        // No button labels in the French data: the French fallbacks (stop has no label).
        Assert.Equal(new[] { "COMMENCER", "PAUSE", "" }, Texts(_buttons));
        Assert.Equal(new[] { "QUITTER" }, Texts(_quit));
        // Before any click the block is stopped and shows only start.
        Assert.Equal("False False True: start", State());

        _buttons.start.onClick.Invoke();
        EngineHost.RunFrames(1);
        Assert.Equal("True False False: pause,stop", State());
        _buttons.pause.onClick.Invoke();
        EngineHost.RunFrames(1);
        Assert.Equal("False True False: start", State());
        // Start and stop in the same frame leave the block stopped, and events records each
        // callback in order.
        _buttons.start.onClick.Invoke();
        _buttons.stop.onClick.Invoke();
        EngineHost.RunFrames(1);
        Assert.Equal("False False True: start", State());
        Assert.Equal("start pause start stop", events);

        // A stop button hidden and left unassigned is no fault.
        (_buttons.displayStopButton, _buttons.stop) = (false, null);
        // Console.Error is swapped for a StringWriter for one frame and restored in finally even
        // if that frame throws; nothing logged may contain Exception.
        TextWriter error = System.Console.Error;
        StringWriter log = new StringWriter();
        System.Console.SetError(log);
        try
        {
            EngineHost.RunFrames(1);
        }
        finally
        {
            System.Console.SetError(error);
        }
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void SlidersSpanBothRangesAndTakeAZeroStepAsNone()
    {
        // Ranges 0..5 and 5..10: the maximum reaches 10. A step of 0 is no step: the slider runs 0..10.
        (GPv3.GetParameterConstraint("MIN").max, GPv3.GetParameterConstraint("MAX").min) = (5, 5);
        GPv3.GetParameterConstraint("TILT").step = 0;
        // The new blocks are built after the constraints are changed, so they read the altered
        // ranges and step when they set up on the next frame.
        MinMaxSliderBlock range = Block<MinMaxSliderBlock>("range2");
        (range.min_parameterKey, range.max_parameterKey) = ("MIN", "MAX");
        Slider("min", range);
        Slider("max", range);
        SliderBlock tilt = Block<SliderBlock>("tilt2");
        tilt.parameterKey = "TILT";
        Slider("slider", tilt);
        EngineHost.RunFrames(1);

        // The max slider is the second slider under the block. 9 lies within MAX's range of 5 to
        // 10 and is stored as given.
        range.GetComponentsInChildren<Slider>()[1].value = 9;
        // 7.25 is not a multiple of the original 0.5 step; with a step of 0, the slider and the
        // parameter keep it exactly.
        tilt.GetComponentInChildren<Slider>().value = 7.25f;
        Assert.Equal((10f, 9, 10f, 7.25f), (range.GetComponentsInChildren<Slider>()[1].maxValue, GPv3.GetParameter<int>("MAX"),
            tilt.GetComponentInChildren<Slider>().maxValue, GPv3.GetParameter<float>("TILT")));
    }
}
