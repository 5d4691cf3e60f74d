/*
 * The settings menu scene is built from bare UI components with listeners wired as the scene wires
 * them. The tests check that menu edits reach Variables: the movement preset, the tilt angle and
 * its label, direction angle parsing, the session duration cap and the min–max durations. Menu is
 * also used by the exercise tests. The second test checks that the display mode manager and
 * Settings agree on settings.cfg, and it restores any existing file afterwards.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static UiTests;

/// <summary>
/// The settings menu (issue 7), built as a scene with the listeners its scene wires; the display mode.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Each toggle calls set with its own index on any change, on or off. i is the Select
    /// parameter, so every lambda keeps its own value.
    /// </summary>
    private static Toggle[] Toggles(int count, Action<int> set) => Enumerable.Range(0, count).Select(i =>
    {
        Toggle toggle = Ui<Toggle>("toggle" + i);
        toggle.onValueChanged.AddListener(_ => set(i));
        return toggle;
    }).ToArray();

    private static MinMaxSlider Range(UnityAction<float, float> set)
    {
        MinMaxSlider range = Ui<MinMaxSlider>("range");
        range.sliderMin = Ui<Slider>("min", range);
        range.sliderMax = Ui<Slider>("max", range);
        range.label = Ui<Text>("label", range);
        // Both sliders reach 10, which the random-duration checks below depend on.
        range.sliderMin.maxValue = range.sliderMax.maxValue = 10;
        range.sliderMin.onValueChanged.AddListener(range.SetValueMin);
        range.sliderMax.onValueChanged.AddListener(range.SetValueMax);
        // Slider changes go to the range, which reports its pair to the menu setter.
        range.OnValueChanged.AddListener(set);
        return range;
    }

    internal static UIManager_Menu Menu()
    {
        UIManager_Menu menu = null;
        EngineHost.RegisterScene("Menu", () =>
        {
            Variables variables = Ui<Variables>("Variables");
            variables.directions = Enumerable.Range(0, 10).Select(_ => new Variables.Direction()).ToArray();
            // The angle starts at 5; the test moves it to 7.
            variables.tiltAngle = 5;
            menu = Ui<UIManager_Menu>("Menu");
            (menu.ghost_Mode, menu.ghost_Movement, menu.ghost_Usage) = (Ui<Dropdown>("mode"), Ui<Dropdown>("movement"), Ui<Dropdown>("usage"));
            menu.toggleDirections = Toggles(10, i => menu.SetDirectionEnabled(i));
            menu.valuesDirections = menu.toggleDirections.Select(t => Ui<InputField>("angle", t)).ToArray();
            menu.togglesMode = Toggles(3, menu.SetMode);
            menu.togglesMovement = Toggles(4, menu.SetMovement);
            menu.togglesUsage = Toggles(2, menu.SetUsage);
            menu.togglesFlexibleMode = Toggles(4, menu.SetFlexibleMode);
            FillPlaceHoldersWithSlider tilt = Ui<FillPlaceHoldersWithSlider>("tilt");
            tilt.placeholders = new[] { Ui<Text>("placeholder", tilt) };
            menu.sliderTiltAngle = tilt.GetComponent<SolviraDevelopment.Parameters.SliderBlock>();
            Slider slider = menu.sliderTiltAngle.slider = Ui<Slider>("slider", tilt);
            slider.maxValue = 10;
            slider.onValueChanged.AddListener(menu.SetAngle);
            menu.toggleRandomDuration = Ui<Toggle>("random");
            menu.sliderTiltDuration = Range(menu.SetTiltDuration);
            menu.sliderMaintienDuration = Range(menu.SetSustainDuration);
            menu.sliderPauseDuration = Range(menu.SetPauseDuration);
            menu.sliderImpulsionRandomDuration = Range(menu.SetImpulsionDuration);
            (menu.toggleSwayReferencedVision, menu.toggleLimitedDuration) = (Ui<Toggle>("sway"), Ui<Toggle>("limited"));
            menu.inputfieldLimitedDuration = Ui<InputField>("duration");
            (menu.placeholderTop, menu.placeholderBottom) = (Ui<Text>("top"), Ui<Text>("bottom"));
            menu.disabledInFlexibleMode = new GameObject[0];
        });
        EngineHost.LoadScene("Menu");
        // Three frames let the scene's components set themselves up before the test edits them.
        EngineHost.RunFrames(3);
        return menu;
    }

    [Fact]
    public void MenuEditsLandInVariables()
    {
        EngineHost.Reset();
        UIManager_Menu menu = Menu();
        Variables variables = Variables.GetSingleton();

        // Toggle index 2 is the Axis movement.
        menu.togglesMovement[2].isOn = true;
        menu.sliderTiltAngle.slider.value = 7;
        EngineHost.RunFrames(2);

        // The Axis preset: the even directions below 8.
        Assert.Equal(Variables.Movements.Axis, variables.movements);
        Assert.Equal(new[] { 0, 2, 4, 6 }, Enumerable.Range(0, 10).Where(i => variables.directions[i].enabled));
        Assert.Equal(7, variables.tiltAngle);
        // The label shows one decimal place and a degree sign.
        Assert.Equal("7.0°", menu.sliderTiltAngle.GetComponent<FillPlaceHoldersWithSlider>().placeholders[0].text);

        // An unparsable angle clears its field and stores -1.
        menu.valuesDirections[4].text = "abc";
        menu.SetDirectionValue(4);
        // A failed parse empties the field and stores -1 as the angle.
        Assert.Equal(("", -1f), (menu.valuesDirections[4].text, variables.directions[4].angle));

        // Directions 8 and up show and keep up to 7.5, above the 7° tilt angle.
        variables.directions[8].angle = 7.5f;
        // The angle is set straight in Variables, and a frame refreshes the field before
        // SetDirectionValue reads it back.
        EngineHost.RunFrames(1);
        menu.SetDirectionValue(8);
        Assert.Equal(("7.5", 7.5f), (menu.valuesDirections[8].text, variables.directions[8].angle));

        menu.SetSessionDuration("5000");
        // 5000 is capped to 3600.
        Assert.Equal(3600, variables.sessionDuration);

        // Random durations: moving the minimum near the maximum pushes the maximum up, but at the
        // top of the range holds the minimum back.
        MinMaxSlider range = menu.sliderTiltDuration;
        menu.toggleRandomDuration.isOn = true;
        EngineHost.RunFrames(2);
        range.sliderMax.value = 8;
        range.sliderMin.value = 7.5f;
        // Min 7.5 against max 8 pushes the max up to 8.5, keeping a 1 s gap.
        Assert.Equal((7.5f, 8.5f), (variables.tiltDuration, variables.tiltDurationMax));
        range.sliderMax.value = 10;
        range.sliderMin.value = 9.5f;
        EngineHost.RunFrames(2);
        // With the max at 10 the gap cannot grow upward, so the minimum is held back to 9. The
        // label shows two decimals.
        Assert.Equal((9f, 10f), (variables.tiltDuration, variables.tiltDurationMax));
        Assert.Equal("9.00s - 10.00s", range.label.text);

        // Overridden, the range reports the sliders as they are.
        range.overrided = true;
        range.sliderMax.value = 6;
        // With override set, no gap is kept, so the minimum 9 is left above the maximum 6.
        Assert.Equal((9f, 6f), (variables.tiltDuration, variables.tiltDurationMax));
    }

    [Fact]
    public void DisplayModeManagerAndSettingsAgreeOnSettingsCfg()
    {
        EngineHost.Reset();
        // The file sits one folder above the data path. Its current contents are saved and put
        // back in the finally block.
        string path = Application.dataPath + "/../settings.cfg";
        string saved = File.Exists(path) ? File.ReadAllText(path) : null;
        try
        {
            // A previous launch left the screen mode.
            File.WriteAllLines(path, new[] { "volume=3", "enableSecondScreenDisplay=True" });
            SwitchBox mode = null;
            EngineHost.RegisterScene("Menu", () =>
            {
                DisplayModeManager manager = Ui<DisplayModeManager>("DisplayMode");
                manager.gpv2_ghost = Ui<Toggle>("ghost");
                manager.displayModeSwitch = mode = Ui<SwitchBox>("switch");
                mode.cursor = Ui<RectTransform>("cursor", mode);
                mode.OnValueChanged.AddListener(manager.SetSecondDisplayMode);
            });
            EngineHost.LoadScene("Menu");
            EngineHost.RunFrames(2);
            // The file says True, but after loading the setting reads false and the switch shows
            // 0.
            Assert.Equal((true, false, 0), (Settings.Exists("enableSecondScreenDisplay"), Settings.GetBool("enableSecondScreenDisplay"), mode.value));

            mode.ToggleValue();
            EngineHost.RunFor(0.3f);
            // After 0.3 s the switch is at 1 with its cursor halfway. The setting is saved true,
            // and the other line in the file stays first.
            Assert.Equal((true, 1, 0.5f), (Settings.GetBool("enableSecondScreenDisplay"), mode.value, mode.cursor.anchorMin.x));
            Assert.Equal("volume=3", File.ReadAllLines(path)[0]);
        }
        finally
        {
            File.Delete(path);
            // The file is put back only if one existed before the test.
            if (saved != null)
            {
                File.WriteAllText(path, saved);
            }
        }
    }
}
