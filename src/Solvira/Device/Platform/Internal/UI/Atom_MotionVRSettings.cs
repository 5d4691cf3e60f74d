/*
 * Binds a MotionVR settings panel to the static state of MotionVR_Manager in both directions.
 * Start wires each slider and toggle to a setter that writes its value into the manager. Update
 * reads the manager back each frame to move the tilt cursor, refresh labels, sliders and toggles,
 * and redraw the factor outline. Because Update writes slider and toggle values, their listeners
 * fire again; each setter returns early when the manager already holds the value, so this echo
 * changes nothing. The smoothness slider works the same way but stores its value through
 * StaticVR_Manager.
 */
using UnityEngine.UI;
using Solvira.Device;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal.Analysis;
using Solvira.Device.Platform.Internal.MotionVR;
using Solvira.PatientManager.Settings;
using Solvira.Translate;

namespace Solvira.Device.Platform.Internal.UI
{
    using UnityEngine;

    public class Atom_MotionVRSettings : MonoBehaviour
    {
        public RectTransform Cursor;
        public UnityEngine.UI.Extensions.UILineRenderer AllFactorsFeedback;
        public Text RearText;
        public Slider RearSlider;
        public Text FrontText;
        public Slider FrontSlider;
        public Text LeftText;
        public Slider LeftSlider;
        public Text RightText;
        public Slider RightSlider;
        public Text BottomText;
        public Slider BottomSlider;
        public Text TopText;
        public Slider TopSlider;
        public Toggle ManualControlToggle;
        public Toggle FlexibleModeToggle;
        public GameObject FlexibleModeSettings;
        public Text FlexibleModeSmoothnessText;
        public Slider FlexibleModeSmoothnessSlider;

        /// <summary>
        /// Fill graphic of the smoothness slider, looked up by child path in Start and tinted in
        /// Update to show whether flexible mode is on.
        /// </summary>
        private Image FlexibleModeSmoothnessSliderImage;
        /// <summary>
        /// Last factors drawn; they start at -1 so the first Update refreshes the labels, sliders
        /// and outline unless a factor is exactly -1.
        /// </summary>
        private float prevFactor_Rear = -1f;
        private float prevFactor_Front = -1f;
        private float prevFactor_Left = -1f;
        private float prevFactor_Right = -1f;
        private float prevFactor_Top = -1f;
        private float prevFactor_Bottom = -1f;

        private void Start()
        {
            // Assigning a fresh event drops every listener the control already had, including ones
            // set in the editor, so only the handler added here reacts; the sliders below are
            // wired the same way.
            ManualControlToggle.onValueChanged = new Toggle.ToggleEvent();
            ManualControlToggle.onValueChanged.AddListener(value => ToggleManualControl(value));

            // RemoveAllListeners clears only listeners added from code; listeners set in the
            // editor stay attached, unlike the fresh-event approach used for the other controls.
            FlexibleModeToggle.onValueChanged.RemoveAllListeners();
            FlexibleModeToggle.onValueChanged.AddListener(value => ToggleFlexibleMode(value));

            RearSlider.onValueChanged = new Slider.SliderEvent();
            RearSlider.onValueChanged.AddListener(value => SetRearFactor(value));

            FrontSlider.onValueChanged = new Slider.SliderEvent();
            FrontSlider.onValueChanged.AddListener(value => SetFrontFactor(value));

            LeftSlider.onValueChanged = new Slider.SliderEvent();
            LeftSlider.onValueChanged.AddListener(value => SetLeftFactor(value));

            RightSlider.onValueChanged = new Slider.SliderEvent();
            RightSlider.onValueChanged.AddListener(value => SetRightFactor(value));

            BottomSlider.onValueChanged = new Slider.SliderEvent();
            BottomSlider.onValueChanged.AddListener(value => SetBottomFactor(value));

            TopSlider.onValueChanged = new Slider.SliderEvent();
            TopSlider.onValueChanged.AddListener(value => SetTopFactor(value));

            // This listener is added without clearing earlier ones, and it ignores the passed
            // value, reading normalizedValue from the slider instead.
            FlexibleModeSmoothnessSlider.onValueChanged.AddListener(value => SetFlexibleModeSmoothness());

            FlexibleModeSmoothnessSliderImage = FlexibleModeSmoothnessSlider.transform.Find("Fill Area/Fill")?.GetComponent<Image>();

            // One immediate refresh so the controls show the manager's values as soon as the panel
            // starts.
            Update();
        }

        private void Update()
        {
            Vector2 modvalue = new Vector2(MotionVR_Manager.GetSentModifiers().Roll, MotionVR_Manager.GetSentModifiers().Pitch);
            // Roll drives x and Pitch drives y; vectors longer than 1 are normalized to stay on
            // the unit disk, then (v + 1) / 2 maps -1..1 to 0..1 anchors, so (2, 0) becomes (1, 0)
            // and anchors at (1, 0.5), while (0, -0.5) anchors at (0.5, 0.25).
            Cursor.anchorMin = Cursor.anchorMax = ((modvalue.magnitude > 1 ? modvalue.normalized : modvalue) + Vector2.one) * 0.5f;

            // Redraws only when some factor differs from the last drawn one, so the label strings
            // and the outline are not rebuilt every frame.
            if (prevFactor_Rear != MotionVR_Manager.FactorRear ||
                prevFactor_Front != MotionVR_Manager.FactorFront ||
                prevFactor_Left != MotionVR_Manager.FactorLeft ||
                prevFactor_Right != MotionVR_Manager.FactorRight ||
                prevFactor_Top != MotionVR_Manager.FactorTop ||
                prevFactor_Bottom != MotionVR_Manager.FactorBottom)
            {
                prevFactor_Rear = MotionVR_Manager.FactorRear;
                prevFactor_Front = MotionVR_Manager.FactorFront;
                prevFactor_Left = MotionVR_Manager.FactorLeft;
                prevFactor_Right = MotionVR_Manager.FactorRight;
                prevFactor_Top = MotionVR_Manager.FactorTop;
                prevFactor_Bottom = MotionVR_Manager.FactorBottom;

                MotionVRFactorsFeedback(AllFactorsFeedback, 32);
                // F0 rounds to whole percent, so a factor of 0.756 shows as 76%.
                RearText.text = TranslateText.GetTranslation("Rear", "Arrière") + " " + (MotionVR_Manager.FactorRear * 100).ToString("F0") + "%";
                // Writing slider.value raises onValueChanged, which reaches SetRearFactor and its
                // siblings; they return early because the value already matches. A factor outside
                // a slider's range is clamped by the slider, and the listener then writes the
                // clamped value back to the manager.
                RearSlider.value = MotionVR_Manager.FactorRear;
                FrontText.text = TranslateText.GetTranslation("Front", "Avant") + " " + (MotionVR_Manager.FactorFront * 100).ToString("F0") + "%";
                FrontSlider.value = MotionVR_Manager.FactorFront;
                LeftText.text = TranslateText.GetTranslation("Left", "Gauche") + " " + (MotionVR_Manager.FactorLeft * 100).ToString("F0") + "%";
                LeftSlider.value = MotionVR_Manager.FactorLeft;
                RightText.text = TranslateText.GetTranslation("Right", "Droite") + " " + (MotionVR_Manager.FactorRight * 100).ToString("F0") + "%";
                RightSlider.value = MotionVR_Manager.FactorRight;
                BottomText.text = TranslateText.GetTranslation("Bottom", "Bas") + " " + (MotionVR_Manager.FactorBottom * 100).ToString("F0") + "%";
                BottomSlider.value = MotionVR_Manager.FactorBottom;
                TopText.text = TranslateText.GetTranslation("Top", "Haut") + " " + (MotionVR_Manager.FactorTop * 100).ToString("F0") + "%";
                TopSlider.value = MotionVR_Manager.FactorTop;
            }

            // Toggles raise onValueChanged only when isOn actually changes, and the handlers
            // ignore values the manager already holds, so copying state every frame stays quiet.
            ManualControlToggle.isOn = MotionVR_Manager.ManualControlEnabled;
            FlexibleModeToggle.isOn = MotionVR_Manager.FlexibleModeEnabled;

            FlexibleModeSmoothnessText.text = TranslateText.GetTranslation(
                "Flexible mode smoothness",
                "Lissage du mode souple") + " " + StaticVR_Manager.GetFlexibleModeSmoothness().ToString("F2");

            FlexibleModeSmoothnessSlider.interactable = MotionVR_Manager.FlexibleModeEnabled;
            // Maps smoothness 0.1..1.5 onto the slider's 0..1 position, e.g. 0.8 gives 0.5; values
            // outside the range pin the handle to an end because InverseLerp clamps. Setting
            // normalizedValue can fire SetFlexibleModeSmoothness, which converts the position back
            // over the same range.
            FlexibleModeSmoothnessSlider.normalizedValue = Mathf.InverseLerp(0.1f, 1.5f, StaticVR_Manager.GetFlexibleModeSmoothness());
            // Blue fill while flexible mode is on, grey while it is off and the slider is not
            // interactable.
            FlexibleModeSmoothnessSliderImage.color = MotionVR_Manager.FlexibleModeEnabled ? new Color32(31, 164, 222, 255) : new Color32(185, 185, 185, 255);

            // The manual control toggle is shown only when the manager instance allows manual
            // control.
            ManualControlToggle.gameObject.SetActive(PersistentSingleton<MotionVR_Manager>.Instance.allowManualControl);
        }

        /// <summary>
        /// Builds a closed outline whose reach along each half-axis is the matching factor of the
        /// current dynamic platform device, and hands it to the line renderer. Angles run from 0 to
        /// 360 inclusive, so the first and last points coincide; pointsCount must be at least 2 or
        /// the angle step divides by zero.
        /// </summary>
        private void MotionVRFactorsFeedback(UnityEngine.UI.Extensions.UILineRenderer lineRenderer, int pointsCount = 100)
        {
            float angle;
            float x, y;

            Vector2[] vertices = new Vector2[pointsCount];
            for (int i = 0; i < pointsCount; i++)
            {
                // With 32 points the step is 360 / 31, about 11.6 degrees.
                angle = i * 360f / (pointsCount - 1);
                // The left half (90 < angle < 270) uses FactorLeft and the rest FactorRight; the
                // upper half (0 < angle < 180) uses FactorFront and the rest FactorRear. With no
                // current device the nullable product is null and ?? gives 0, collapsing every
                // point to the centre. Example: FactorRight 0.5 at 0 degrees gives x 0.5 and y 0,
                // stored as (0.75, 0.5).
                x = Mathf.Cos(angle * Mathf.Deg2Rad) * ((angle > 90 && angle < 270) ? MotionVR_Manager.CurrentDynamicPlatformDevice?.FactorLeft : MotionVR_Manager.CurrentDynamicPlatformDevice?.FactorRight) ?? 0.0f;
                y = Mathf.Sin(angle * Mathf.Deg2Rad) * ((angle > 0 && angle < 180) ? MotionVR_Manager.CurrentDynamicPlatformDevice?.FactorFront : MotionVR_Manager.CurrentDynamicPlatformDevice?.FactorRear) ?? 0.0f;
                vertices[i] = (new Vector2(x, y) + Vector2.one) / 2.0f;
            }

            lineRenderer.Points = vertices;
        }

        public void ToggleManualControl(bool value)
        {
            // The equality guard turns the echo from Update's isOn write into a no-op; every
            // setter below uses the same guard.
            if (MotionVR_Manager.ManualControlEnabled == value)
            {
                return;
            }

            MotionVR_Manager.ManualControlEnabled = value;
        }

        public void ToggleFlexibleMode(bool value)
        {
            if (MotionVR_Manager.FlexibleModeEnabled == value)
            {
                return;
            }

            MotionVR_Manager.FlexibleModeEnabled = value;
        }

        public void SetRearFactor(float value)
        {
            if (MotionVR_Manager.FactorRear == value)
            {
                return;
            }

            MotionVR_Manager.FactorRear = value;
        }

        public void SetFrontFactor(float value)
        {
            if (MotionVR_Manager.FactorFront == value)
            {
                return;
            }

            MotionVR_Manager.FactorFront = value;
        }

        public void SetLeftFactor(float value)
        {
            if (MotionVR_Manager.FactorLeft == value)
            {
                return;
            }

            MotionVR_Manager.FactorLeft = value;
        }

        public void SetRightFactor(float value)
        {
            if (MotionVR_Manager.FactorRight == value)
            {
                return;
            }

            MotionVR_Manager.FactorRight = value;
        }

        public void SetBottomFactor(float value)
        {
            if (MotionVR_Manager.FactorBottom == value)
            {
                return;
            }

            MotionVR_Manager.FactorBottom = value;
        }

        public void SetTopFactor(float value)
        {
            if (MotionVR_Manager.FactorTop == value)
            {
                return;
            }

            MotionVR_Manager.FactorTop = value;
        }

        public void SetFlexibleModeSmoothness()
        {
            // Lerp over 0.1..1.5 inverts Update's InverseLerp, so slider position 0.5 stores 0.8.
            StaticVR_Manager.SetFlexibleModeSmoothness(Mathf.Lerp(0.1f, 1.5f, FlexibleModeSmoothnessSlider.normalizedValue));
        }
    }
}
