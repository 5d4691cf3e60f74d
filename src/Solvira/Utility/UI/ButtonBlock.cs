/*
 * Shows a translated label on a child Button and forwards the button's clicks to the OnClick
 * event, dimming the label and disabling the button when interractable is false. In play mode the
 * components and label are set up once in Start. In the editor every Update searches the children
 * again and reapplies them, so hierarchy and term edits show at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class ButtonBlock : MonoBehaviour
    {

        public string labelTerm;
        public bool interractable = true;

        public UnityEvent OnClick = new UnityEvent();

        /* *** *** Components to toggle state *** *** */

        Text _label;
        Image _image;
        Button _button;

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
                // Only alpha changes, 1 when interactable and 0.25 otherwise, and the label's RGB
                // is kept.
                _label.color = new Color(_label.color.r, _label.color.g, _label.color.b, interractable ? 1f : 0.25f);
            }

            if ((bool)_button)
            {
                _button.interactable = interractable;
            }
        }

        void GetComponents(bool force = false)
        {
            if (!_label || force)
            {
                // The first Text in the hierarchy under this object, the object itself included,
                // becomes the label.
                Text[] labels = GetComponentsInChildren<Text>();
                if (labels.Length > 0)
                {
                    _label = labels[0];
                }
            }
            if (!_image || force)
            {
                _image = GetComponentInChildren<Image>();
            }
            if (!_button || force)
            {
                _button = GetComponentInChildren<Button>();
            }
        }


        void SetStaticLabelsAndValues()
        {
            if ((bool)_label)
            {
                _label.text = GPv3.GetTranslation(labelTerm);
                if (string.IsNullOrEmpty(_label.text))
                {
                    _label.text = "<empty text>";
                }
            }
            if ((bool)_button)
            {
                // Removing before adding keeps a single forwarding listener even though edit mode
                // repeats this every frame. The lambda reads OnClick at click time, so listeners
                // added to OnClick later are still reached.
                _button.onClick.RemoveAllListeners();
                _button.onClick.AddListener(() => OnClick.Invoke());
            }
        }

    }
}
