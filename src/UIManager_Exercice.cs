/*
 * Binds the exercise screen's controls to the shared Variables singleton and shows
 * ExerciceManager's live state. Every Update writes the stored settings back into toggles, fields,
 * dropdown and sliders, and refreshes the translated labels, score, elapsed or remaining time,
 * phase progress bars and plate previews. The public Set methods are UI callbacks that store user
 * edits in Variables. dontTriggerEvent is held true while the class writes controls itself, so
 * callbacks raised by those writes are not taken as user edits. Changing the exercise mode before
 * the exercise starts resets the score and reloads the active scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Solvira;
using Solvira.PatientManager;
using System.Collections.Generic;

public class UIManager_Exercice : MonoBehaviour
{
    public Toggle[] toggleDirections;
    public InputField[] valuesDirections;
    public Toggle[] togglesMovement;
    public Toggle[] togglesUsage;

    public SolviraDevelopment.Parameters.SliderBlock sliderTiltAngle;

    public MinMaxSlider sliderTiltDuration;
    public MinMaxSlider sliderMaintienDuration;
    public MinMaxSlider sliderPauseDuration;

    public GameObject togglesFlexibleModeContainer;
    public Toggle[] togglesFlexibleMode;
    public MinMaxSlider sliderImpulsionDuration;

    public Text placeholderTop, placeholderBottom;

    public ExerciceManager exerciceManager;

    public Slider[] tiltProgression, impulsionProgression;
    public GameObject slidersTiltProgressionContainer, slidersImplusionProgressionContainer;

    public ShowRoom showRoom_current, showRoom_next;

    public Dropdown ghost_Movement, ghost_Usage;
    public Toggle toggleSwayReferencedVision;
    public Toggle randomDurationsToggle;

    public Transform environementPivot;
    public GameObject ballFeedback;

    public Transform CameraPivot;

    /// <summary>
    /// True while this class sets controls itself; SetExerciceMode then does nothing, SetMovement
    /// applies no preset and SetDirectionEnabled leaves the movement unchanged.
    /// </summary>
    private bool dontTriggerEvent = false;

    public GameObject[] disabledInFlexibleMode;

    /// <summary>
    /// Space clicks the first button while it is active, otherwise the second.
    /// </summary>
    public Button[] playPauseButtons;

    public Dropdown exerciceMode;

    public Text scoreValue;

    public Text durationLabel, durationValue;

    private void Start()
    {
        // Under the flag, as in Update, so selecting the stored movement applies no direction
        // preset.
        dontTriggerEvent = true;
        togglesMovement[(int)Variables.GetSingleton().movements].isOn = true;
        dontTriggerEvent = false;

        // Three options whose texts Update replaces with translations each frame; their indices
        // double as Variables.Mode values, written by Update and cast back by SetExerciceMode.
        exerciceMode.options = new List<Dropdown.OptionData>()
        {
            new Dropdown.OptionData("tmp"),new Dropdown.OptionData("tmp"),new Dropdown.OptionData("tmp")
        };

        // One Update pass makes the controls show stored settings before RefreshGameObjects shows
        // the parts for the current mode.
        Update();

        RefreshGameObjects();
    }

    void Update()
    {
        // Variables is the source for random durations: the toggle and all four sliders are
        // overwritten from it each frame.
        randomDurationsToggle.isOn = Variables.GetSingleton().randomDurations;

        sliderTiltDuration.randomDuration = Variables.GetSingleton().randomDurations;
        sliderMaintienDuration.randomDuration = Variables.GetSingleton().randomDurations;
        sliderPauseDuration.randomDuration = Variables.GetSingleton().randomDurations;
        sliderImpulsionDuration.randomDuration = Variables.GetSingleton().randomDurations;

        exerciceMode.options[0].text = GPv3.GetTranslation("\"exercice_tilt\"");
        exerciceMode.options[1].text = GPv3.GetTranslation("\"exercice_impulse\"");
        exerciceMode.options[2].text = GPv3.GetTranslation("\"exercice_flexible\"");

        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (playPauseButtons[0].gameObject.activeSelf)
            {
                playPauseButtons[0].onClick.Invoke();
            }
            else
            {
                playPauseButtons[1].onClick.Invoke();
            }
        }

        scoreValue.text = exerciceManager.GetScore().ToString("F0");

        durationLabel.text = (Variables.instance.limitedDuration ? GPv3.GetTranslation("\"remainingDuration\"") : GPv3.GetTranslation("\"elapsedDuration\""));
        // With a limited session this is sessionDuration minus timeElapsed, e.g. 180 - 42.3 shows
        // "138" after F0 rounding; otherwise timeElapsed itself.
        durationValue.text = (Variables.instance.limitedDuration ? (Variables.instance.sessionDuration - exerciceManager.timeElapsed) : exerciceManager.timeElapsed).ToString("F0");

        // With sway-referenced vision the environment follows CameraPivot and the ball feedback is
        // hidden; without it the pivot is detached and reset to the origin with zero rotation
        // every frame.
        ballFeedback.SetActive(!Variables.GetSingleton().swayReferencedVision);
        environementPivot.SetParent(Variables.GetSingleton().swayReferencedVision ? CameraPivot : null);
        if (Variables.GetSingleton().swayReferencedVision == false)
        {
            environementPivot.position = Vector3.zero;
            environementPivot.eulerAngles = Vector3.zero;
        }

        // Mise à jour de l'UI en fonction des données ( ne pas déclencher d'events(listener) => exerciceManager false )
        {
            dontTriggerEvent = true;
            for (int i = 0; i < toggleDirections.Length; ++i)
            {
                toggleDirections[i].isOn = Variables.GetSingleton().directions[i].enabled;
            }

            // The mode dropdown is locked once the exercise has started, and its value is written
            // under the flag so a SetExerciceMode call it raises does not reload the scene.
            exerciceMode.interactable = !exerciceManager.IsStarted;
            exerciceMode.value = (int)Variables.GetSingleton().mode;

            for (int i = 0; i < valuesDirections.Length; ++i)
            {
                if (valuesDirections[i].isFocused == false)
                {
                    // Unset angles are stored as -1 and clamp to 0, which shows as an empty field.
                    // Angles are capped as SetDirectionValue caps them: indices 0 to 7 at
                    // tiltAngle, 8 and up at 7.5.
                    float value = Mathf.Clamp(Variables.GetSingleton().directions[i].angle, 0, i < 8 ? Variables.GetSingleton().tiltAngle : 7.5f);
                    if (value == 0)
                    {
                        valuesDirections[i].text = "";
                    }
                    else
                    {
                        // Replace forces a dot as decimal separator in case the current culture
                        // writes a comma.
                        valuesDirections[i].text = value.ToString("F1").Replace(",",".");
                    }
                }
            }

            // The flag also covers the movement toggles, so showing the stored movement applies no
            // direction preset over the saved directions.
            togglesMovement[(int)Variables.GetSingleton().movements].isOn = true;
            dontTriggerEvent = false;
            // Set after the flag drops; SetUsage does not check it.
            togglesUsage[(int)Variables.GetSingleton().usage].isOn = true;

            sliderTiltAngle.SetValue(Variables.GetSingleton().tiltAngle);

            // Set runs on the stored pairs every frame, so each slider re-applies its threshold
            // and fixed-duration rules to them.
            sliderTiltDuration.Set(Variables.GetSingleton().tiltDuration, Variables.GetSingleton().tiltDurationMax);
            sliderMaintienDuration.Set(Variables.GetSingleton().sustainDuration, Variables.GetSingleton().sustainDurationMax);
            sliderPauseDuration.Set(Variables.GetSingleton().pauseDuration, Variables.GetSingleton().pauseDurationMax);

            togglesFlexibleMode[(int)Variables.GetSingleton().flexibleMode].isOn = true;

            sliderImpulsionDuration.Set(Variables.GetSingleton().impulsionDuration, Variables.GetSingleton().impulsionDurationMax);

            placeholderTop.text = "7.5cm";
            placeholderBottom.text = "7.5cm";
        }


        // Each bar takes the manager's fraction for its phase through normalizedValue: four tilt
        // phases, three impulsion phases.
        tiltProgression[0].normalizedValue = exerciceManager.GetTiltElapsedTimePercentage();
        tiltProgression[1].normalizedValue = exerciceManager.GetSustainElapsedTimePercentage();
        tiltProgression[2].normalizedValue = exerciceManager.GetReturnElapsedTimePercentage();
        tiltProgression[3].normalizedValue = exerciceManager.GetPauseElapsedTimePercentage();

        impulsionProgression[0].normalizedValue = exerciceManager.GetResetElapsedTimePercentage();
        impulsionProgression[1].normalizedValue = exerciceManager.GetFlexibleElapsedTimePercentage();
        impulsionProgression[2].normalizedValue = exerciceManager.GetImpulsionElapsedTimePercentage();

        // The cast maps the manager's positions to ShowRoom.PlatePosition by numeric value.
        showRoom_current.currentPosition = (ShowRoom.PlatePosition)exerciceManager.currentPosition;
        showRoom_next.currentPosition = (ShowRoom.PlatePosition)exerciceManager.nextPosition;

        toggleSwayReferencedVision.isOn = Variables.GetSingleton().swayReferencedVision;

        // In the variant without heave, directions 8 and 9 are forced off every frame whatever the
        // toggles or presets set.
        if(Variables.GetSingleton().specialVersionWithoutHeave == true)
        {
            Variables.GetSingleton().directions[8].enabled = false;
            Variables.GetSingleton().directions[9].enabled = false;
        }
    }
    /// <summary>
    /// Shows the controls matching Variables.mode: Tilt shows the three phase duration sliders and
    /// the tilt progress bars, Impulsion the impulsion slider and its bars, and Flexible hides
    /// disabledInFlexibleMode; the flexible-mode toggles stay hidden in every mode.
    /// </summary>
    public void RefreshGameObjects()
    {
        foreach (GameObject go in disabledInFlexibleMode)
        {
            go.SetActive(Variables.GetSingleton().mode != Variables.Mode.Flexible);
        }

        sliderTiltDuration.gameObject.SetActive(Variables.GetSingleton().mode == Variables.Mode.Tilt);
        sliderMaintienDuration.gameObject.SetActive(Variables.GetSingleton().mode == Variables.Mode.Tilt);
        sliderPauseDuration.gameObject.SetActive(Variables.GetSingleton().mode == Variables.Mode.Tilt);

        togglesFlexibleModeContainer.SetActive(false);

        sliderImpulsionDuration.gameObject.SetActive(Variables.GetSingleton().mode == Variables.Mode.Impulsion);

        slidersTiltProgressionContainer.SetActive(Variables.GetSingleton().mode == Variables.Mode.Tilt);
        slidersImplusionProgressionContainer.SetActive(Variables.GetSingleton().mode == Variables.Mode.Impulsion);
    }

    /// <summary>
    /// Does nothing once the exercise has started or while Update writes the dropdown. Otherwise it
    /// stores the mode, resets the score, refreshes the visible controls and reloads the active
    /// scene, whose load completes on the next frame, so the log line runs first.
    /// </summary>
    public void SetExerciceMode(int value)
    {
        if (exerciceManager.IsStarted == false && !dontTriggerEvent)
        {
            Variables.GetSingleton().mode = (Variables.Mode)value;

            exerciceManager.ResetScore();

            RefreshGameObjects();

            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            
            Debug.Log("Scene reloaded");
        }
    }

    /// <summary>
    /// The stored flag reaches the sliders on the next Update, which copies it into each of them.
    /// </summary>
    public void SetRandomDurations(bool value)
    {
        Variables.GetSingleton().randomDurations = value;

        RefreshGameObjects();
    }

    /// <summary>
    /// Out-of-range indices are ignored. A user change marks the movement as Manual; under the flag
    /// the movement is kept.
    /// </summary>
    public void SetDirectionEnabled(int index)
    {
        if((index < 0) || (index >= toggleDirections.Length))
        {
            return;
        }

        Variables.GetSingleton().directions[index].enabled = toggleDirections[index].isOn;

        if (dontTriggerEvent == false)
        {
            Variables.GetSingleton().movements = Variables.Movements.Manual;
        }

        if (Variables.GetSingleton().specialVersionWithoutHeave == true)
        {
            Variables.GetSingleton().directions[8].enabled = false;
            Variables.GetSingleton().directions[9].enabled = false;
        }
    }
    public void SetSwayReferenceVision(bool value)
    {
        Variables.GetSingleton().swayReferencedVision = value;
    }
    /// <summary>
    /// An empty field stores -1, the unset angle. Other text is parsed, clamped to 0 up to
    /// tiltAngle for indices 0 to 7 or to 7.5 for 8 and up, and written back with one decimal: with
    /// tiltAngle 10, "12" at index 3 becomes 10.0 and "9" at index 8 becomes 7.5. Unparsable text
    /// clears the field and stores -1.
    /// </summary>
    public void SetDirectionValue(int index)
    {
        if ((index < 0) || (index >= valuesDirections.Length))
        {
            return;
        }

        if (valuesDirections[index].text == "")
        {
            Variables.GetSingleton().directions[index].angle = -1;
            return;
        }
        
        try
        {
            float value = float.Parse(valuesDirections[index].text);
            value = Mathf.Clamp(value, 0, index < 8 ? Variables.GetSingleton().tiltAngle : 7.5f);

            valuesDirections[index].text = value.ToString("F1");

            Variables.GetSingleton().directions[index].angle = value;
        }
        catch (Exception)
        {
            valuesDirections[index].text = "";

            Variables.GetSingleton().directions[index].angle = -1;
        }
    }

    /// <summary>
    /// Stores the mode without reloading the scene or refreshing the controls, unlike
    /// SetExerciceMode.
    /// </summary>
    public void SetMode(int index)
    {
        Variables.GetSingleton().mode = (Variables.Mode)index;
    }
    /// <summary>
    /// Stores the movement and mirrors it in the ghost dropdown. Outside the flag it applies the
    /// matching direction preset; under the flag it only logs, keeping the saved directions.
    /// </summary>
    public void SetMovement(int index)
    {
        Variables.GetSingleton().movements = (Variables.Movements)index;

        if (ghost_Movement.value != index)
        {
            ghost_Movement.value = index;
        }

        if (dontTriggerEvent == false)
        {
            Debug.Log("Force preset : " + index);
            // The preset's own direction toggles must not turn the movement into Manual.
            dontTriggerEvent = true;
            // Preset 0 enables every direction, 1 only indices 0 to 7, 2 only the even ones among
            // them (0, 2, 4, 6); any other index leaves the directions as they are.
            switch (index)
            {
                case 0:
                    for (int i = 0; i < toggleDirections.Length; ++i)
                    {
                        toggleDirections[i].isOn = true;
                        Variables.GetSingleton().directions[i].enabled = toggleDirections[i].isOn;
                    }
                    break;
                case 1:
                    for (int i = 0; i < toggleDirections.Length; ++i)
                    {
                        toggleDirections[i].isOn = i < 8;
                        Variables.GetSingleton().directions[i].enabled = toggleDirections[i].isOn;
                    }
                    break;
                case 2:
                    for (int i = 0; i < toggleDirections.Length; ++i)
                    {
                        toggleDirections[i].isOn = (i < 8) && (i % 2 == 0);
                        Variables.GetSingleton().directions[i].enabled = toggleDirections[i].isOn;
                    }
                    break;
            }
            dontTriggerEvent = false;
        }
        else
        {
            Debug.Log("Don't trigger preset");
        }

        if (Variables.GetSingleton().specialVersionWithoutHeave == true)
        {
            Variables.GetSingleton().directions[8].enabled = false;
            Variables.GetSingleton().directions[9].enabled = false;
        }
    }
    /// <summary>
    /// Stores the usage and mirrors it in the ghost dropdown, writing only a differing value.
    /// </summary>
    public void SetUsage(int index)
    {
        Variables.GetSingleton().usage = (Variables.Usage)index;

        if (ghost_Usage.value != index)
        {
            ghost_Usage.value = index;
        }
    }

    public void SetAngle(float value)
    {
        Variables.GetSingleton().tiltAngle = value;
    }

    /// <summary>
    /// Takes a (min, max) pair in the shape MinMaxSlider.OnValueChanged raises and stores it as the
    /// phase's lower and upper duration; the three methods below do the same for their phases.
    /// </summary>
    public void SetTiltDuration(float min, float max)
    {
        Variables.GetSingleton().tiltDuration = min;
        Variables.GetSingleton().tiltDurationMax = max;
    }
    public void SetSustainDuration(float min, float max)
    {
        Variables.GetSingleton().sustainDuration = min;
        Variables.GetSingleton().sustainDurationMax = max;
    }
    public void SetPauseDuration(float min, float max)
    {
        Variables.GetSingleton().pauseDuration = min;
        Variables.GetSingleton().pauseDurationMax = max;
    }


    public void SetImpulsionDuration(float min, float max)
    {
        Variables.GetSingleton().impulsionDuration = min;
        Variables.GetSingleton().impulsionDurationMax = max;
    }


    /// <summary>
    /// Switching the option either way replaces a negative session duration with 180.
    /// </summary>
    public void SetLimitedDuration(bool value)
    {
        Variables.GetSingleton().limitedDuration = value;

        if (Variables.GetSingleton().sessionDuration < 0)
        {
            Variables.GetSingleton().sessionDuration = 180;
        }
    }
    /// <summary>
    /// Integer text is clamped to 0 to 3600: "4000" stores 3600, "-5" stores 0, and text that does
    /// not parse, such as "12.5", stores 0.
    /// </summary>
    public void SetSessionDuration(string text)
    {
        try
        {
            Variables.GetSingleton().sessionDuration = Mathf.Clamp(int.Parse(text), 0, 3600);
        }
        catch (Exception)
        {
            Variables.GetSingleton().sessionDuration = 0;
        }
    }
}
