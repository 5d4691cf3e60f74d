using UnityEngine;
using UnityEngine.UI;

namespace SolviraDevelopment.Parameters
{
    /// <summary>
    /// The tilt-angle slider of the menus. Code sets its value; the user's moves leave through the
    /// slider's own onValueChanged, and the value text shows the angle in degrees.
    /// </summary>
    public class SliderBlock : MonoBehaviour
    {
        public Slider slider;
        public Text valueText;

        /// <summary>
        /// The slider raises onValueChanged only when the value differs, so a per-frame call with
        /// the stored angle echoes nothing back.
        /// </summary>
        public void SetValue(float value)
        {
            slider.value = value;
        }

        /// <summary>
        /// The angle as shown, for example "5.0°".
        /// </summary>
        public string GetText()
        {
            return slider.value.ToString("F1") + "°";
        }

        private void Update()
        {
            if (valueText)
            {
                valueText.text = GetText();
            }
        }
    }
}
