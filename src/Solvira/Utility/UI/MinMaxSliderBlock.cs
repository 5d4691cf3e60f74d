/*
 * Edits a range held in two parameters, min_parameterKey and max_parameterKey, with two child
 * sliders that share one track spanning both parameters' bounds. Parameter values are multiplied
 * by GetCoefficient to get slider positions and divided by it on the way back, so a stepped
 * parameter maps each step onto one whole slider unit. Slider listeners clamp the requested value,
 * keep the sliders at least minimalDistance apart and store the result through
 * GPv3.TrySetParameter. Update reads the stored values back every frame and refreshes the value
 * texts. In the editor, components and slider setup are rebuilt on every Update.
 */
using System.Linq;
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class MinMaxSliderBlock : MonoBehaviour
    {

        public string min_parameterKey;
        public string max_parameterKey;
        public string overrideLabelTerm;
        /// <summary>
        /// Smallest allowed gap between min and max, measured in parameter units, not in slider
        /// units.
        /// </summary>
        public float minimalDistance = 0;
        public bool interractable = true;
        public SimpleColorBlock labelColor = new SimpleColorBlock();


        [System.Serializable]
        public class UnityEventFloat : UnityEvent<float>
        {
        }

        public UnityEventFloat OnMinValueChanged = new UnityEventFloat();
        public UnityEventFloat OnMaxValueChanged = new UnityEventFloat();


        /* *** *** Components to toggle state *** *** */

        Text _label;
        Slider _sliderMin;
        Slider _sliderMax;
        Text _labelValueMin;
        Text _labelValueMax;

        // Start is called before the first frame update
        void Start()
        {
            GetComponents();
            SetStaticLabelsAndValues();
        }


        // Update is called once per frame
        void Update()
        {
            if (!Application.isPlaying)
            {
                GetComponents(true);
                SetStaticLabelsAndValues();
            }

            if ((bool)_label)
            {
                _label.color = interractable ? labelColor.normalColor : labelColor.disabledColor;
            }

            // A slider position is the clamped stored value times the coefficient. For example, a
            // stored 3.5 with step 0.5 (coefficient 2) puts the slider at 7.
            float coef = GetCoefficient();
            if ((bool)_sliderMin)
            {
                _sliderMin.value = GetMin() * coef;
                _sliderMin.interactable = interractable;
            }
            // Numeric format string such as "F2" for two decimals, shared by both value labels.
            string decimals = "F" + GetStepDecimals();
            if ((bool)_labelValueMin)
            {
                Parameter c = GPv3.GetParameterConstraint(min_parameterKey);
                // A missing constraint leaves c null, and concatenating the null unit adds
                // nothing.
                _labelValueMin.text = GetMin().ToString(decimals) + c?.unit;
            }
            if ((bool)_sliderMax)
            {
                _sliderMax.value = GetMax() * coef;
                _sliderMax.interactable = interractable;

                // Only the max slider's fill is recoloured, using either the fill colour or the
                // disabled colour of labelColor.
                _sliderMax.fillRect.GetComponent<Image>().color = interractable ? labelColor.fillColor : labelColor.disabledColor;
            }
            if ((bool)_labelValueMax)
            {
                Parameter c = GPv3.GetParameterConstraint(max_parameterKey);
                _labelValueMax.text = GetMax().ToString(decimals) + c?.unit;
            }
        }

        void GetComponents(bool force = false)
        {
            if (!_label || force)
            {
                Text[] labels = GetComponentsInChildren<Text>();
                if (labels.Length > 0)
                {
                    _label = labels[0];
                }
            }
            if (!_sliderMin || force)
            {
                // Sliders are told apart by name: the first slider whose lower-cased name contains
                // "min", and likewise for "max". A name containing both words would be chosen for
                // both sliders.
                _sliderMin = GetComponentsInChildren<Slider>().ToList().Find(x => x.name.ToLower().Contains("min"));
            }
            if (!_sliderMax || force)
            {
                _sliderMax = GetComponentsInChildren<Slider>().ToList().Find(x => x.name.ToLower().Contains("max"));
            }
            // Each value label is the first Text under its own slider, searched only once that
            // slider has been found.
            if ((!_labelValueMin || force) && _sliderMin)
            {
                _labelValueMin = _sliderMin.GetComponentInChildren<Text>();
            }
            if ((!_labelValueMax || force) && _sliderMax)
            {
                _labelValueMax = _sliderMax.GetComponentInChildren<Text>();
            }
        }

        float GetMax()
        {
            Parameter constraint = GPv3.GetParameterConstraint(max_parameterKey);
            if(constraint == null)
            {
                return 0;
			}
			float number = 0;
			if (constraint.GetType() == typeof(float))
			{
				number = GPv3.TryGetParameter<float>(max_parameterKey);
			}
			if (constraint.GetType() == typeof(int))
			{
				number = GPv3.TryGetParameter<int>(max_parameterKey);
			}
			// Clamping keeps the shown value inside the constraint's own min..max, even if the
			// store holds something outside it.
			return Mathf.Clamp(number, constraint.min, constraint.max);
		}
        float GetMin()
        {
            Parameter constraint = GPv3.GetParameterConstraint(min_parameterKey);
            if (constraint == null)
            {
                return 0;
            }
            float number = 0;
			if (constraint.GetType() == typeof(float))
            {
				number = GPv3.TryGetParameter<float>(min_parameterKey);
			}
			if (constraint.GetType() == typeof(int))
            {
				number = GPv3.TryGetParameter<int>(min_parameterKey);
			}
			return Mathf.Clamp(number, constraint.min, constraint.max);
		}

        void SetStaticLabelsAndValues()
        {
            if ((bool)_label)
            {
                _label.text = GetLabel();
            }
            if ((bool)_sliderMin && (bool)_sliderMax)
            {

                // With a positive step the sliders snap to whole numbers, which with the 1/step
                // coefficient means one slider unit per step.
                _sliderMin.wholeNumbers = _sliderMax.wholeNumbers = IsStepped();
     

                float coef = GetCoefficient();

                // Both sliders get the same track, so their positions compare directly. For
                // example, a min parameter of 0..3 and a max parameter of 2..8 with coefficient 1
                // give both sliders a track of 0..8.
                _sliderMin.minValue = _sliderMax.minValue = GetMinValue() * coef;
                _sliderMin.maxValue = _sliderMax.maxValue = GetMaxValue() * coef;

                // Listeners are removed before the initial values are assigned, because assigning
                // Slider.value raises onValueChanged and the old listeners would otherwise write
                // those values straight back to the parameters.
                _sliderMin.onValueChanged.RemoveAllListeners();
                _sliderMax.onValueChanged.RemoveAllListeners();
                _sliderMin.value = GetMin() * coef;
                _sliderMax.value = GetMax() * coef;
    
                // SLIDER MIN VALUE CHANGE CALLBACK
                _sliderMin.onValueChanged.AddListener((value) =>
                {
                    Parameter parameter = GPv3.GetParameterConstraint(min_parameterKey);
                    if (parameter != null)
                    {
                        float coef = GetCoefficient();
                        // The min side stops minimalDistance below the top of the track, leaving
                        // room for the max slider.
                        float requestedValue = Mathf.Clamp(value / coef, GetMinValue(), GetMaxValue() - minimalDistance);

                        // The gap is measured in parameter units. Example: with coefficient 2,
                        // minimalDistance 1 and the max slider at 9 (4.5), moving min to 8 (4.0)
                        // leaves 0.5. The max slider is then pushed to 8 + 2 = 10 (5.0), which
                        // raises the max slider's own listener and stores the new max.
                        if ((_sliderMax.value / coef) - (_sliderMin.value / coef) < minimalDistance)
                        {
                            _sliderMax.value = _sliderMin.value + (minimalDistance * coef);
                        }

						if (parameter.GetType() == typeof(float))
						{
							GPv3.TrySetParameter(min_parameterKey, requestedValue);
						}
						if (parameter.GetType() == typeof(int))
						{
							// Integer parameters get the rounded value, while OnMinValueChanged
							// below still receives the unrounded float.
							GPv3.TrySetParameter(min_parameterKey, Mathf.RoundToInt(requestedValue));
						}
						OnMinValueChanged?.Invoke(requestedValue);
                    }
                });

                // SLIDER MAX VALUE CHANGE CALLBACK
                _sliderMax.onValueChanged.AddListener((value) =>
                {
                    Parameter parameter = GPv3.GetParameterConstraint(max_parameterKey);
                    if (parameter != null)
                    {
                        float coef = GetCoefficient();
                        // Mirrors the min callback. The max side stays at least minimalDistance
                        // above the bottom of the track, and a gap that is too small pushes the
                        // min slider down.
                        float requestedValue = Mathf.Clamp(value / coef, GetMinValue() + minimalDistance, GetMaxValue());

                        if ((_sliderMax.value / coef) - (_sliderMin.value / coef) < minimalDistance)
                        {
                            _sliderMin.value = _sliderMax.value - (minimalDistance * coef);
                        }

						if (parameter.GetType() == typeof(float))
						{
							GPv3.TrySetParameter(max_parameterKey, requestedValue);
						}
						if (parameter.GetType() == typeof(int))
						{
							GPv3.TrySetParameter(max_parameterKey, Mathf.RoundToInt(requestedValue));
						}
						OnMaxValueChanged?.Invoke(requestedValue);
                    }
                });

            }
        }

        string GetLabel()
        {
            // The label term is chosen in this order: overrideLabelTerm, then min_parameterKey,
            // then max_parameterKey.
            string label = GPv3.GetTranslation(!string.IsNullOrEmpty(overrideLabelTerm) ?
                overrideLabelTerm : (!string.IsNullOrEmpty(min_parameterKey) ? min_parameterKey : max_parameterKey));
            if (string.IsNullOrEmpty(label))
            {
                return "<empty text>";
            }
            return label;
        }

        bool IsStepped()
        {
            Parameter minConstraint = GPv3.GetParameterConstraint(min_parameterKey);
            Parameter maxConstraint = GPv3.GetParameterConstraint(max_parameterKey);
            if (minConstraint == null && maxConstraint == null)
            {
                return false;
            }
            // Step -1 (or any step of zero or less) means unstepped; a positive step on either side
            // makes the sliders stepped.
            return Mathf.Max(minConstraint != null ? minConstraint.step : -1, maxConstraint != null ? maxConstraint.step : -1) > 0;
        }

        int GetStepDecimals()
        {
            // Counts decimal digits from the float's text, accepting a comma as the separator.
            // 0.25 gives 2, and a whole number gives 0.
            int DecimalCount(float value) =>
                Mathf.Floor(value) == value ? 0 :
                    value.ToString().Replace(",", ".").Split('.')[1].Length;
            Parameter minConstraint = GPv3.GetParameterConstraint(min_parameterKey);
            Parameter maxConstraint = GPv3.GetParameterConstraint(max_parameterKey);

            if (minConstraint == null && maxConstraint == null)
            {
                // With neither constraint known, one decimal is shown.
                return 1;
            }

            float step = Mathf.Max(minConstraint != null ? minConstraint.step : -1, maxConstraint != null ? maxConstraint.step : -1);
            if (step > 0)
            {
                return DecimalCount(step);
            }
            else
            {
                // Without a positive step, the widest decimal count among the four bounds is used,
                // with a missing minimum counted as 0 and a missing maximum as 1. Bounds 0..1.5
                // and 0..10 give 1.
                return Mathf.Max(new int[5] { DecimalCount(minConstraint != null ? minConstraint.min : 0),
                    DecimalCount(minConstraint != null ? minConstraint.max : 1),
                    DecimalCount(maxConstraint != null ? maxConstraint.min : 0),
                    DecimalCount(maxConstraint != null ? maxConstraint.max : 1), 0 });
            }
        }


        /// <summary>
        /// The track starts at the lower of the two minimums, with a missing side counting as 0. So
        /// with only a max constraint whose minimum is 2, the track still starts at 0.
        /// </summary>
        float GetMinValue()
        {
            Parameter minConstraint = GPv3.GetParameterConstraint(min_parameterKey);
            Parameter maxConstraint = GPv3.GetParameterConstraint(max_parameterKey);
            if (minConstraint == null && maxConstraint == null)
            {
                return 0;
            }
            return Mathf.Min(
                minConstraint != null ? minConstraint.min : 0,
                maxConstraint != null ? maxConstraint.min : 0);
        }

        float GetMaxValue()
        {
            Parameter minConstraint = GPv3.GetParameterConstraint(min_parameterKey);
            Parameter maxConstraint = GPv3.GetParameterConstraint(max_parameterKey);

            float minValue = Mathf.Min(minConstraint != null ? minConstraint.min : 0, maxConstraint != null ? maxConstraint.min : 0);
            // Takes the larger of the two upper bounds, so the range spans both parameters. If the
            // range collapses (min equals max), 1 is used so the slider keeps a usable span.
            float maxValue = Mathf.Max(minConstraint != null ? minConstraint.max : 1, maxConstraint != null ? maxConstraint.max : 1);
            if (((minConstraint == null && maxConstraint == null) || (minValue == maxValue)))
            {
                return 1;
            }
            return maxValue;
        }

        /// <summary>
        /// With step 0.25 on the min side the coefficient is 4, so a parameter value of 1.5 sits at
        /// slider position 6.
        /// </summary>
        float GetCoefficient()
        {
            Parameter minConstraint = GPv3.GetParameterConstraint(min_parameterKey);
            Parameter maxConstraint = GPv3.GetParameterConstraint(max_parameterKey);
            // The min side's positive step takes priority. Without any, 10^decimals is used, so for
            // bounds 0..1.5 the sliders run 0..15.
            if (minConstraint != null && minConstraint.step > 0) return 1f / minConstraint.step;
            if (maxConstraint != null && maxConstraint.step > 0) return 1f / maxConstraint.step;
            return Mathf.Pow(10, GetStepDecimals());
        }

    }
}
