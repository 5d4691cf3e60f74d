/*
 * Binds one boolean parameter from the GPv3 parameter store to a labelled toggle. Each Update sets
 * the toggle from the stored value, and the toggle's listener writes user changes back and raises
 * OnValueChanged. Changes are only written when the parameter has a constraint. Outside play mode
 * the components and label are refreshed every frame so edits show in the editor.
 */
using System;
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class ToggleBlock : MonoBehaviour
    {
        [Serializable]
        public class UnityEventBool : UnityEvent<bool>
        {
        }

        public string parameterKey;
        public string overrideLabelTerm;

        public bool interractable = true;
        public SimpleColorBlock labelColor = new SimpleColorBlock();

        public UnityEventBool OnValueChanged = new UnityEventBool();

        private Text _label;
        private Toggle _toggle;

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

            if (_toggle)
            {
                _toggle.isOn = GetValue();
                _toggle.interactable = interractable;
            }
        }

        private void GetComponents(bool force = false)
        {
            // The first Text child found is the label.
            if (!_label || force) _label = GetComponentInChildren<Text>();
            if (!_toggle || force) _toggle = GetComponentInChildren<Toggle>();
        }

        private void SetStaticLabelsAndValues()
        {
            if (_label)
            {
                _label.text = GetLabel();
            }

            if (_toggle)
            {
                // Existing listeners are cleared so repeated edit-mode calls leave one write-back
                // handler.
                _toggle.onValueChanged.RemoveAllListeners();
                _toggle.onValueChanged.AddListener(value =>
                {
                    if (GPv3.GetParameterConstraint(parameterKey) != null)
                    {
                        GPv3.TrySetParameter(parameterKey, value);
                        if (OnValueChanged != null) OnValueChanged.Invoke(value);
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

        private bool GetValue()
        {
            // A parameter with no constraint shows as off.
            if (GPv3.GetParameterConstraint(parameterKey) == null) return false;
            return GPv3.TryGetParameter(parameterKey, false);
        }
    }
}
