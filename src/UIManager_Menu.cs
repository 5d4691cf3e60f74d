/*
 * Binds the main menu's controls to the shared Variables singleton. Start switches the thread to
 * the en-US culture, loads the tilt angle and phase duration sliders, waits for the end of the
 * frame, then selects the mode, movement and usage toggles from the ghost dropdowns and fills the
 * session duration field. Every Update writes the stored settings back into the controls and shows
 * only the parts for the current mode and usage, except random durations, which it reads from its
 * toggle. The public Set methods are UI callbacks storing user edits, with mode, movement and
 * usage mirrored into the ghost dropdowns.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Globalization;
using System.Threading;

public class UIManager_Menu : MonoBehaviour
{
    // Ghost dropdown
    public Dropdown ghost_Mode;
    public Dropdown ghost_Movement;
    public Dropdown ghost_Usage;

    // Toggles manip directions
    public Toggle[] toggleDirections;
    public InputField[] valuesDirections;

    public Toggle[] togglesMode;
    public Toggle[] togglesMovement;
    public Toggle[] togglesUsage;

    public SolviraDevelopment.Parameters.SliderBlock sliderTiltAngle;

    // Toggle RND duration
    public Toggle toggleRandomDuration;

    // Toggle durations manipulations
    public MinMaxSlider sliderTiltDuration;
    public MinMaxSlider sliderMaintienDuration;
    public MinMaxSlider sliderPauseDuration;

    // Toggle flexible
    public Toggle[] togglesFlexibleMode;

    // Toggle duration impulsion
    public MinMaxSlider sliderImpulsionRandomDuration;

    public Toggle toggleSwayReferencedVision;

    // Placeholder duration
    public Toggle toggleLimitedDuration;
    public InputField inputfieldLimitedDuration;

    public Text placeholderTop, placeholderBottom;

    public GameObject[] disabledInFlexibleMode;

    /// <summary>
    /// True while this class sets direction toggles itself, so SetDirectionEnabled keeps the
    /// current movement instead of switching it to Manual.
    /// </summary>
    private bool dontTriggerEvent = false;

    IEnumerator Start()
    {
        // en-US makes float.Parse and ToString use a dot as decimal separator on this thread,
        // matching the text Update writes into the direction fields.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

        sliderTiltAngle.SetValue(Variables.GetSingleton().tiltAngle);

        sliderTiltDuration.Set(Variables.GetSingleton().tiltDuration, Variables.GetSingleton().tiltDurationMax);
        sliderMaintienDuration.Set(Variables.GetSingleton().sustainDuration, Variables.GetSingleton().sustainDurationMax);
        sliderPauseDuration.Set(Variables.GetSingleton().pauseDuration, Variables.GetSingleton().pauseDurationMax);

        yield return new WaitForEndOfFrame();

        Initialisation();

        inputfieldLimitedDuration.text = Variables.GetSingleton().sessionDuration.ToString("F0");
        
        placeholderTop.text = "7.5cm";
        placeholderBottom.text = "7.5cm";
    }

    /// <summary>
    /// Ghost dropdown values index the toggle arrays directly, so each must be below its array's
    /// length.
    /// </summary>
    private void Initialisation()
    {
        togglesMode[ghost_Mode.value].isOn = true;
        togglesMovement[ghost_Movement.value].isOn = true;
        togglesUsage[ghost_Usage.value].isOn = true;
    }

    void Update()
    {
        foreach (GameObject go in disabledInFlexibleMode)
        {
            // Unassigned entries are skipped.
            if (go != null)
            {
                go.SetActive(Variables.GetSingleton().mode != Variables.Mode.Flexible);
            }
        }

        // Mise à jour de l'UI en fonction des données ( ne pas déclencher d'events(listener) => exerciceManager false )
        {
            dontTriggerEvent = true;
            for (int i = 0; i < toggleDirections.Length; ++i)
            {
                toggleDirections[i].isOn = Variables.GetSingleton().directions[i].enabled;
            }

            dontTriggerEvent = false;
            
            for (int i = 0; i < valuesDirections.Length; ++i)
            {
                if(valuesDirections[i].isFocused == false)
                {
                    // Capped as SetDirectionValue caps them: 0 to 7 at the tilt angle, 8 and up
                    // at 7.5.
                    float value = Mathf.Clamp( Variables.GetSingleton().directions[i].angle , 0 , i < 8 ? Variables.GetSingleton().tiltAngle : 7.5f);
                    if (value == 0)
                    {
                        valuesDirections[i].text = "";
                    }
                    else
                    {
                        valuesDirections[i].text = value.ToString("F1").Replace(",", ".");
                    }
                }

                // Angle fields are shown only in Advanced usage, but their text is refreshed even
                // while hidden.
                valuesDirections[i].gameObject.SetActive(Variables.GetSingleton().usage == Variables.Usage.Advanced);
            }

            // Set without the flag; SetMode does not check it.
            togglesMode[(int)Variables.GetSingleton().mode].isOn = true;

            dontTriggerEvent = true;

            // SetMovement here does not read the flag: it acts whenever the toggle it reports is
            // on and raises the flag itself around its preset.
            togglesMovement[(int)Variables.GetSingleton().movements].isOn = true;

            dontTriggerEvent = false;
            togglesUsage[(int)Variables.GetSingleton().usage].isOn = true;

            sliderTiltAngle.SetValue(Variables.GetSingleton().tiltAngle);

            // Random durations flow the other way here: the toggle is the source, Variables
            // follows it, then each slider.
            Variables.GetSingleton().randomDurations = toggleRandomDuration.isOn;

            sliderTiltDuration.randomDuration = Variables.GetSingleton().randomDurations;
            sliderMaintienDuration.randomDuration = Variables.GetSingleton().randomDurations;
            sliderPauseDuration.randomDuration = Variables.GetSingleton().randomDurations;

            sliderImpulsionRandomDuration.randomDuration = Variables.GetSingleton().randomDurations;

            // Each duration slider is shown only in its mode and re-Set from the stored pair every
            // frame, so its threshold rules keep holding.
            sliderTiltDuration.gameObject.SetActive(Variables.GetSingleton().mode == Variables.Mode.Tilt);
            sliderTiltDuration.Set(Variables.GetSingleton().tiltDuration, Variables.GetSingleton().tiltDurationMax);
            
            sliderMaintienDuration.gameObject.SetActive(Variables.GetSingleton().mode == Variables.Mode.Tilt);
            sliderMaintienDuration.Set(Variables.GetSingleton().sustainDuration, Variables.GetSingleton().sustainDurationMax);
            
            sliderPauseDuration.gameObject.SetActive(Variables.GetSingleton().mode == Variables.Mode.Tilt);
            sliderPauseDuration.Set(Variables.GetSingleton().pauseDuration, Variables.GetSingleton().pauseDurationMax);

            togglesFlexibleMode[(int)Variables.GetSingleton().flexibleMode].isOn = true;

            sliderImpulsionRandomDuration.gameObject.SetActive(Variables.GetSingleton().mode == Variables.Mode.Impulsion);
            sliderImpulsionRandomDuration.Set(Variables.GetSingleton().impulsionDuration, Variables.GetSingleton().impulsionDurationMax);

            // The limited duration and sway vision toggles follow Variables each frame.
            toggleLimitedDuration.isOn = Variables.GetSingleton().limitedDuration;

            toggleSwayReferencedVision.isOn = Variables.GetSingleton().swayReferencedVision;

            placeholderTop.text = "7.5cm";
            placeholderBottom.text = "7.5cm";
        }
        
        // Directions 8 and 9 are forced off each frame in the variant without heave;
        // SetDirectionEnabled here does not do it itself.
        if(Variables.GetSingleton().specialVersionWithoutHeave == true)
        {
            Variables.GetSingleton().directions[8].enabled = false;
            Variables.GetSingleton().directions[9].enabled = false;
        }
    }

    /// <summary>
    /// Out-of-range indices are ignored. A user click on a direction switches the movement to
    /// Manual; writes under the flag keep it.
    /// </summary>
    public void SetDirectionEnabled(int index)
    {
        if ((index < 0) || (index >= toggleDirections.Length))
        {
            return;
        }

        Variables.GetSingleton().directions[index].enabled = toggleDirections[index].isOn;
        
        if(dontTriggerEvent == false)
        {
            Variables.GetSingleton().movements = Variables.Movements.Manual;
        }
    }
    public void SetSwayReferenceVision(bool value)
    {
        Variables.GetSingleton().swayReferencedVision = value;
    }
    /// <summary>
    /// Same rules as the exercise screen: empty text stores -1, parsed values are clamped to 0 up
    /// to tiltAngle for indices 0 to 7 or 7.5 above, so "3" at index 9 stays 3.0, and unparsable
    /// text clears the field and stores -1.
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
    /// Stores the mode and mirrors it into ghost_Mode, which Initialisation reads.
    /// </summary>
    public void SetMode(int index)
    {
        Variables.GetSingleton().mode = (Variables.Mode)index;

        if(ghost_Mode.value != index)
        {
            ghost_Mode.value = index;
        }
    }
    /// <summary>
    /// Acts only when the toggle at index is on, so the toggle switched off in the same group
    /// change is ignored. Presets as on the exercise screen: 0 all directions, 1 indices 0 to 7, 2
    /// the even ones among them; ghost_Movement then records the choice.
    /// </summary>
    public void SetMovement(int index)
    {
        if (togglesMovement[index].isOn)
        {
            Variables.GetSingleton().movements = (Variables.Movements)index;

            // The preset's own direction toggles must not turn the movement into Manual.
            dontTriggerEvent = true;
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

            ghost_Movement.value = index;
        }
    }
    /// <summary>
    /// Stores the usage and mirrors it into ghost_Usage; Update then shows or hides the angle
    /// fields.
    /// </summary>
    public void SetUsage(int index)
    {
        Variables.GetSingleton().usage = (Variables.Usage)index;
        
        if (ghost_Usage.value != index)
        {
            ghost_Usage.value = index;
        }
    }
    /// <summary>
    /// Acts only for the toggle being switched on, since a toggle group also reports the one
    /// switched off.
    /// </summary>
    public void SetFlexibleMode(int index)
    {
        if (togglesFlexibleMode[index].isOn)
        {
            Variables.GetSingleton().flexibleMode = (Variables.FlexibleMode)index;
        }
    }

    /// <summary>
    /// Update copies toggleRandomDuration back over this value every frame, so the toggle decides.
    /// </summary>
    public void SetRandomDurations(bool value)
    {
        Variables.GetSingleton().randomDurations = value;
    }

    public void SetAngle(float value)
    {
        Variables.GetSingleton().tiltAngle = value;
    }

    /// <summary>
    /// Stores a (min, max) pair as raised by MinMaxSlider.OnValueChanged; the three methods below
    /// do the same for their phases.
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
    /// Empty or non-integer text stores 0; integers are clamped to 0 to 3600, so "5000" stores
    /// 3600.
    /// </summary>
    public void SetSessionDuration(string text)
    {
        Debug.Log("SetSessionDuration " + text);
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
