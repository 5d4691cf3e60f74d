/*
 * Binds a child Dropdown to the parameter named by parameterKey. The options are the keys of that
 * parameter's constraint, each translated, and the selected index is the integer stored under the
 * key. Each Update writes the stored value into the dropdown, with 0 passed as the fallback. A
 * user choice goes back through the listener to GPv3.TrySetParameter and then to OnValueChanged.
 * Edit mode repeats the component search and option setup every frame.
 */
using Solvira.PatientManager;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class DropdownBlock : MonoBehaviour
    {

        public string parameterKey;
        public string overrideLabelTerm;
        public bool interractable = true;
        public SimpleColorBlock labelColor = new SimpleColorBlock();

        [System.Serializable]
        public class UnityEventInt : UnityEvent<int>
        {
        }

        public UnityEventInt OnValueChanged = new UnityEventInt();

        /* *** *** Components to toggle state *** *** */

        Text _label;
        Dropdown _dropdown;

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
                // The label colour switches wholesale between the normal and disabled colours of
                // labelColor.
                _label.color = interractable ? labelColor.normalColor : labelColor.disabledColor;
            }

            if ((bool)_dropdown)
            {
                // This runs every frame in play mode too, so a value changed elsewhere in the
                // parameter store shows up without any event.
                _dropdown.value = GPv3.TryGetParameter(parameterKey, 0);
                _dropdown.interactable = interractable;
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
            if (!_dropdown || force)
            {
                _dropdown = GetComponentInChildren<Dropdown>();
            }
        }


        void SetStaticLabelsAndValues()
        {
            if ((bool)_label)
            {
                _label.text = GetLabel();
            }
            if ((bool)_dropdown)
            {

                // An option's index is the position of its key in constraint.options.Keys, so that
                // key order decides which stored integer each entry stands for.
                _dropdown.options = GetOptions().Select(x => new Dropdown.OptionData(x)).ToList();
                _dropdown.onValueChanged.RemoveAllListeners();
                _dropdown.onValueChanged.AddListener((value) =>
                {
                    // Without a constraint for the key, the choice is neither stored nor reported.
                    Parameter p = GPv3.GetParameterConstraint(parameterKey);
                    if(p != null)
                    {
                        int requestedValue = Mathf.Clamp(value, 0, p.options.Keys.Count);
                        GPv3.TrySetParameter(parameterKey, requestedValue);
                        // Listeners receive the value after clamping, the same value that was
                        // passed to TrySetParameter.
                        OnValueChanged?.Invoke(requestedValue);
                    }
                });
            }
        }

        string GetLabel()
        {
            // overrideLabelTerm, when set, replaces parameterKey as the translation term.
            string label = GPv3.GetTranslation(string.IsNullOrEmpty(overrideLabelTerm) ? parameterKey : overrideLabelTerm);
            if (string.IsNullOrEmpty(label))
            {
                return "<empty text>";
            }
            return label;
        }

        string[] GetOptions()
        {
            Parameter constraint = GPv3.GetParameterConstraint(parameterKey);
            if(constraint == null)
            {
                // No constraint gives an empty option list, so the dropdown shows no entries.
                return new string[0];
            }

            string[] options = constraint.options.Keys.ToArray();
            for (int i = 0; i < options.Length; i++)
            {
                options[i] = GPv3.GetTranslation(options[i]);
            }
            return options;

        }

    }


}
