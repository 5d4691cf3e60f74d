/*
 * Shows a translated caption and the current value of the result named by resultKey, using the
 * first two Text components under the object for the caption and the value. The caption is set in
 * Start and on every editor frame. The value text is rebuilt on every Update, so it follows the
 * result as it changes. Decimal places come from the parameter constraint registered under the
 * same key.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class ResultBlock : MonoBehaviour
    {

        public string resultKey;
        public string overrideLabelTerm;

        /* *** *** Components to toggle state *** *** */

        Text _label;
        Text _labelValue;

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

            if ((bool)_labelValue)
            {
                _labelValue.text = GetValueLabel();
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
            if (!_labelValue || force)
            {
                // The value text is the second Text found. With only one Text under the object it
                // stays unset, and no value is shown.
                Text[] labels = GetComponentsInChildren<Text>();
                if (labels.Length > 1)
                {
                    _labelValue = labels[1];
                }
            }
        }

        void SetStaticLabelsAndValues()
        {
            if ((bool)_label)
            {
                _label.text = GetLabel();
            }
        }

        string GetLabel()
        {
            string label = GPv3.GetTranslation(string.IsNullOrEmpty(overrideLabelTerm) ? resultKey : overrideLabelTerm);
            if (string.IsNullOrEmpty(label))
            {
                return "<empty text>";
            }
            return label;
        }

        string GetValueLabel()
        {
            Result results = GPv3.GetResultConstraints(resultKey);
            if (results == null)
            {
                // "---" stands for a result that GPv3 has no entry for.
                return "---";
            }
            if(results.GetType() == typeof(float))
            {
				if(string.IsNullOrEmpty(results.unit))
				{
					return System.Convert.ToSingle(results.value).ToString("F" + GetStepDecimals());
				}
				return System.Convert.ToSingle(results.value).ToString("F" + GetStepDecimals()) + results.unit;
			}
            // Other values use their own ToString with the unit appended directly, so 42 with unit
            // "%" gives "42%".
            if(string.IsNullOrEmpty(results.unit))
            {
                return results.value.ToString();
            }
            return results.value.ToString() + results.unit;
        }

        int GetStepDecimals()
		{
			int DecimalCount(float value) =>
                Mathf.Floor(value) == value ? 0 :
                    value.ToString().Replace(",", ".").Split('.')[1].Length;
            // Looks up a parameter constraint, not the result, under resultKey. Without one, one
            // decimal is used.
            Parameter constraint = GPv3.GetParameterConstraint(resultKey);

            if(constraint == null)
            {
                return 1;
            }
            // A step of zero or more sets the decimals, so step 0.01 gives 2 and step 0 gives 0. A
            // negative step falls back to the widest decimal count among the bounds.
            if (constraint.step >= 0)
            {
                return DecimalCount(constraint.step);
            }
            else
            {
                return Mathf.Max(new int[3] { DecimalCount(constraint.min), DecimalCount(constraint.max), 0 });
            }
		}

    }
}
