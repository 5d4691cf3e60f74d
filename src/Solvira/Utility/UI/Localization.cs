/*
 * Writes the translation of term into whichever of the TextMeshPro, UI Text and TextMesh
 * components are found under this object. It translates once in Start and again whenever
 * Communication.OnInitialization fires, and it unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;
using TMPro;

namespace Solvira.Utility.UI
{
    [ExecuteAlways]
    public class Localization : MonoBehaviour
    {

        public string term;

        TMP_Text _tmp_text;
        Text _legacy_text;
        TextMesh _legacy_textMesh;

        void Awake()
        {
            // Components are looked up only here, so text components added under the object later
            // are not picked up.
            GetComponents();
        }

        // Start is called before the first frame update
        void Start()
        {
            ApplyTermTranslation();
            Communication.OnInitialization.AddListener(ApplyTermTranslation);
        }

        /// <summary>
        /// Leaves the static event, so a destroyed component is no longer called or kept.
        /// </summary>
        void OnDestroy()
        {
            Communication.OnInitialization.RemoveListener(ApplyTermTranslation);
        }

        void GetComponents()
        {
            _tmp_text = GetComponentInChildren<TMP_Text>();
            _legacy_text = GetComponentInChildren<Text>();
            _legacy_textMesh = GetComponentInChildren<TextMesh>();
        }

        void ApplyTermTranslation()
        {
            string translate = GPv3.GetTranslation(term);
            if (string.IsNullOrEmpty(translate))
            {
                // A null or empty translation becomes the placeholder, so the field never ends up
                // blank.
                translate = "<empty text>";
            }
            if ((bool)_tmp_text)
            {
                _tmp_text.text = translate;
            }
            if ((bool)_legacy_text)
            {
                _legacy_text.text = translate;
            }
            if ((bool)_legacy_textMesh)
            {
                _legacy_textMesh.text = translate;
            }
        }

    }

}
