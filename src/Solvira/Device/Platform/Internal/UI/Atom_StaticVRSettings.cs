/*
 * Lets the user set StaticVR_Manager's sensitivity with a slider that shows it as a whole-number
 * percentage and stores the slider value divided by 100.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Device.Platform.Internal.UI
{
    using TranslateText = Translate.TranslateText;

    public class Atom_StaticVRSettings : MonoBehaviour
    {
        public Text SensitivityText;
        public Slider Sensitivity;

        void Start()
        {
            Sensitivity.onValueChanged = new Slider.SliderEvent();
            // Slider 250 stores 2.5; results are clamped to 0.1..3.0, so 5 stores 0.1.
            Sensitivity.onValueChanged.AddListener(value => SetSensitivityValue(Mathf.Clamp(value / 100.0f, 0.1f, 3.0f)));
            Sensitivity.wholeNumbers = true;
            Update();
        }

        void Update()
        {
            SensitivityText.text = TranslateText.GetTranslation("Sensitivity: ", "Sensibilité : ") + (PersistentSingleton<StaticVR_Manager>.Instance.sensitivity * 100).ToString("F2") + "%";
            // Setting value fires the listener, and SetSensitivityValue ignores it when the value
            // is unchanged.
            Sensitivity.value = PersistentSingleton<StaticVR_Manager>.Instance.sensitivity * 100.0f;
        }

        public void SetSensitivityValue(float value)
        {
            if (PersistentSingleton<StaticVR_Manager>.Instance.sensitivity == value)
                return;

            PersistentSingleton<StaticVR_Manager>.Instance.sensitivity = value;
        }
    }
}
