/*
 * Swings the platform between two opposite full-scale modifiers for a test screen, changing side
 * every frequency seconds. Update refreshes the label and sliders, then, while started, advances
 * the clock and sends the pair of values picked by the dropdown. OnStart and OnStop switch the
 * swing on and off, and ChangeFrequency turns a slider value into the step length.
 */
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Dropdown = UnityEngine.UI.Dropdown;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Toggle = UnityEngine.UI.Toggle;

public class FrequencyTest : MonoBehaviour
{
    public Text frequencyText;
    public Slider frequencySlider;
    public Slider timeSlider;

    /// <summary>
    /// x and y are the lower and upper bounds, in seconds, of the step length.
    /// </summary>
    public Vector2 frequencyRange;

    public bool isStarted = false;
    /// <summary>
    /// Seconds each step lasts; the side flips when time reaches it.
    /// </summary>
    private float frequency;
    private float time;

    public LogicalModifiers position;
    public Dropdown movementDropdown;
    public int step = 0;

    private void Start() {
        isStarted = false;
        time = 0;
        frequency = 1;
        step = 0;
    }

    private void Update() {
        frequencyText.text = frequency.ToString("F2");
        frequencySlider.normalizedValue = Mathf.InverseLerp(frequencyRange.x, frequencyRange.y, frequency);
        // Shows progress through the current step, from 0 to 1.
        timeSlider.normalizedValue = Mathf.Clamp01(time / frequency);
        if (isStarted) {
            // Wraps by subtraction, so step alternates 0, 1, 0, …
            if (time >= frequency) {
                step = (step + 1) % 2;
                time -= frequency;
            }

            time += Time.deltaTime;

            // Option 0 drives the first axis ±1, option 1 the second, option 2 both with the same
            // sign and option 3 both with opposite signs. Any other value sends nothing.
            switch (movementDropdown.value) {
                case 0: {
                    if (step == 0) {
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(1, 0, 0));
                    }
                    else {
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(-1, 0, 0));
                    }

                    break;
                }
                case 1: {
                    if (step == 0) {
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(0, 1, 0));
                    }
                    else {
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(0, -1, 0));
                    }
                    break;
                }
                case 2: {
                    if (step == 0) {
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(1, 1, 0));
                    }
                    else {
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(-1, -1, 0));
                    }
                    break;
                }
                case 3: {
                    if (step == 0) {
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(1, -1, 0));
                    }
                    else {
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(-1, 1, 0));
                    }
                    break;
                }
            }
            Debug.Log("Send "+step);
        }
    }

    public void OnStart() {
        isStarted = true;
        time = 0;
        step = 0;
    }
    public void OnStop() {
        isStarted = false;
    }

    public void ChangeFrequency(float value) {
        // Snaps to multiples of 0.25. With a range of (0.5, 2.5) and a value of 0.3: the lerp
        // gives 1.1, 1.1 / 0.25 = 4.4 rounds to 4, and the result is 1.0.
        frequency = Mathf.Round(Mathf.Clamp(Mathf.Lerp(frequencyRange.x, frequencyRange.y, value), frequencyRange.x, frequencyRange.y) / 0.25f) * 0.25f;
    }
}
