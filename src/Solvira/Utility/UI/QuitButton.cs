/*
 * Sets the first Text under the assigned quit button to the translation of "quit_button_label",
 * once in Start and again on every editor Update.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    using Settings = Solvira.PatientManager.Settings;
    [ExecuteAlways]
    public class QuitButton : MonoBehaviour
    {

        public Button quit;

        // Start is called before the first frame update
        void Start()
        {
            ApplyLocalization(true);
        }

        // Update is called once per frame
        void Update()
        {
            if (!Application.isPlaying)
            {
                ApplyLocalization();
            }
        }

        void ApplyLocalization(bool verbose = false)
        {
            string label = GPv3.GetTranslation("quit_button_label");
            // generate default value if not in translation list
            if(label == "quit_button_label")
            {
                // Only the call from Start passes verbose, so the warning appears once per start
                // and not on every editor frame.
                if (verbose)
                {
                    Debug.LogWarning("Please add the key quit_button_label to the translation list");
                }
                // The FR language setting gets the French label, and every other language gets the
                // English one.
                label = Settings.CommonSettings.GetLanguage() == Settings.Language.FR ? "QUITTER" : "QUIT";
            }
            if ((bool)quit)
            {
                quit.GetComponentInChildren<Text>().text = label;
            }
        }
    }
}
