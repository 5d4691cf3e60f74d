/*
 * Shows one numeric parameter from the GPv3 parameter store as a labelled slider with a value
 * text. The slider works in scaled units: GetCoefficient multiplies the parameter's min and max,
 * and the listener divides the slider value by it and clamps it before writing it back. In each
 * Update the slider position and value text are read from the stored parameter, so the store, not
 * the slider, holds the value. Outside play mode the child components and static settings are
 * looked up again every frame so edits show in the editor.
 */
using System;
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class SliderBlock : MonoBehaviour
    {
        [Serializable]
        public class UnityEventBool : UnityEvent<float>
        {
        }

        /// <summary>
        /// Key of the parameter. With no constraint for it, the slider spans 0 to 1, the value text
        /// shows "---" and moves are not written.
        /// </summary>
        public string parameterKey;
        public string overrideLabelTerm;

        public bool interractable = true;
        public SimpleColorBlock labelColor = new SimpleColorBlock();

        public UnityEventBool OnValueChanged = new UnityEventBool();

        private Text _label;
        private Slider _slider;
        private Text _labelValue;

        private void Start()
        {
            GetComponents(false);
            SetStaticLabelsAndValues();
        }

        private void Update()
        {
            if (!Application.isPlaying)
            {
                GetComponents(true);
                SetStaticLabelsAndValues();
            }

            if (_label)
            {
                _label.color = interractable ? labelColor.normalColor : labelColor.disabledColor;
            }

            if (_slider)
            {
                _slider.normalizedValue = GetNormalizedValue();
                _slider.interactable = interractable;
                _slider.fillRect.GetComponent<Image>().color = interractable ? labelColor.fillColor : labelColor.disabledColor;
            }
            if (_labelValue)
            {
                _labelValue.color = interractable ? labelColor.normalColor : labelColor.disabledColor;
                _labelValue.text = GetValueLabel();
            }
        }

        /// <summary>
        /// The first Text child is taken as the label and the second as the value text; the force
        /// flag is used in edit mode.
        /// </summary>
        private void GetComponents(bool force = false)
        {
            if (!_label || force)
            {
                var texts = GetComponentsInChildren<Text>();
                if (texts.Length > 0) _label = texts[0];
            }

            if (!_slider || force)
            {
                _slider = GetComponentInChildren<Slider>();
            }

            if (!_labelValue || force)
            {
                var texts = GetComponentsInChildren<Text>();
                if (texts.Length > 1) _labelValue = texts[1];
            }
        }

        private void SetStaticLabelsAndValues()
        {
            if (_label)
            {
                _label.text = GetLabel();
            }

            if (_slider)
            {
                _slider.wholeNumbers = IsStepped();
                _slider.minValue = GetMinValue();
                _slider.maxValue = GetMaxValue();
                // Clearing the listeners first stops the handler from stacking up when this runs
                // again in each edit-mode frame.
                _slider.onValueChanged.RemoveAllListeners();
                _slider.onValueChanged.AddListener(value =>
                {
                    var param = GPv3.GetParameterConstraint(parameterKey);
                    if (param != null)
                    {
                        var coeff = GetCoefficient();
                        // Turns slider units back into parameter units. For example, with step 0.5
                        // the coefficient is 2, so slider position 7 becomes 3.5. If min equals
                        // max, the upper bound is 1, which treats the parameter as normalized.
                        var clampedValue = Mathf.Clamp(value / coeff, param.min, param.min == param.max ? 1.0f : param.max);
                        if (param.GetType() == typeof(float)) GPv3.TrySetParameter(parameterKey, clampedValue);
                        if (param.GetType() == typeof(int)) GPv3.TrySetParameter(parameterKey, Mathf.RoundToInt(clampedValue));
                        if (OnValueChanged != null) OnValueChanged.Invoke(clampedValue);
                    }
                });
            }
        }

        private string GetLabel()
        {
            string label = GPv3.GetTranslation(String.IsNullOrEmpty(overrideLabelTerm) ? parameterKey : overrideLabelTerm);
            if (String.IsNullOrEmpty(label))
            {
                return "<empty text>";
            }

            return label;
        }

        /// <summary>
        /// A positive step gives whole-number slider positions, because the coefficient scales
        /// each step to exactly 1. A step of zero or less means no step.
        /// </summary>
        private bool IsStepped() => GPv3.GetParameterConstraint(parameterKey)?.step > 0;
        /// <summary>
        /// Counts decimals from the text form of the step, or of min and max when there is no step;
        /// commas are turned into dots for locales that write decimals with one. For example, step
        /// 0.25 gives 2, and with no constraint the result is 1.
        /// </summary>
        private int GetStepDecimals()
        {
            int DecimalCount(float value) => Mathf.Floor(value) == value ? 0 : value.ToString().Replace(",", ".").Split('.')[1].Length;
            var param = GPv3.GetParameterConstraint(parameterKey);
            if (param == null) return 1;
            return param.step > 0 ? DecimalCount(param.step) : Mathf.Max(DecimalCount(param.min), DecimalCount(param.max), 0);
        }

        private float GetMinValue()
        {
            var coefficient = GetCoefficient();
            var param = GPv3.GetParameterConstraint(parameterKey);
            return param == null ? 0.0f : param.min * coefficient;
        }

        private float GetMaxValue()
        {
            var coefficient = GetCoefficient();
            var param = GPv3.GetParameterConstraint(parameterKey);
            // When min equals max, the range runs to 1 times the coefficient, matching the clamp
            // in the slider listener.
            return param == null || param.min == param.max ? 1.0f * coefficient : param.max * coefficient;
        }

        private float GetNormalizedValue()
        {
            var param = GPv3.GetParameterConstraint(parameterKey);
            if (param == null) return 0.0f;

            var value = 0.0f;

            if (param.GetType() == typeof(float))
                value = GPv3.TryGetParameter(parameterKey, 0.0f);
            if (param.GetType() == typeof(int))
                value = GPv3.TryGetParameter(parameterKey, 0);

            // When min equals max, the stored value is taken as already normalized to 0 to 1.
            return param.min == param.max ? Mathf.Clamp01(value) : Mathf.Clamp01(Mathf.InverseLerp(param.min, param.max, value));
        }

        private string GetValueLabel()
        {
            var param = GPv3.GetParameterConstraint(parameterKey);
            if (param == null) return "---";

            var value = param.min;
            if (param.GetType() == typeof(float))
                value = GPv3.TryGetParameter(parameterKey, 0.0f);
            if (param.GetType() == typeof(int))
                value = GPv3.TryGetParameter(parameterKey, 0);

            // The unit is appended with no space, e.g. step 0.5 and unit "s" give "3.5s".
            return String.IsNullOrEmpty(param.unit) ? $"{value.ToString("F" + GetStepDecimals())}" : $"{value.ToString("F" + GetStepDecimals())}{param.unit}";
        }

        /// <summary>
        /// Sometimes, the displayed value is an inverse of the value used internaly. For example, percentage is normalized but displayed from 0 to 100
        /// </summary>
        private float GetCoefficient()
        {
            var param = GPv3.GetParameterConstraint(parameterKey);
            if (param == null) return 1.0f;
            // Each step becomes one whole slider unit. Without a step, the coefficient is 10 to
            // the power of the decimal count: with min 0 and max 1.25 it is 100, so the slider
            // spans 0 to 125.
            if (param.step > 0) return 1.0f / param.step;
            return Mathf.Pow(10, GetStepDecimals());
        }
    }
}
