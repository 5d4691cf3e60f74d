/*
 * Shows the weight and centre-of-pressure cursors for the force plate and colours the panel for
 * dark or light mode. It also runs in the editor, where only the colours are applied; in play mode
 * it wires the tare button, refreshes the weight text at most every half second and moves the
 * cursors every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal.StaticVR;
using Solvira.PatientManager.Settings;
using Solvira.Translate;

namespace Solvira.Device.Platform.Internal.UI
{
    [ExecuteInEditMode]
    public class Atom_StaticVRFeedback : MonoBehaviour
    {
        public bool darkMode = true;
        public Text WeightText;
        public RectTransform cursorLeft, cursorRight, cursorGlobal;
        public Button TareButton;
        public Image Background;

        /// <summary>
        /// Starts at DateTime's default value, so the first Update in play mode writes the weight
        /// at once.
        /// </summary>
        private DateTime _lastUpdate;

        void Start()
        {
            if (Application.isPlaying)
            {
                TareButton.onClick = new Button.ButtonClickedEvent();
                TareButton.onClick.AddListener(() => Tare());
                Update();
            }

            WeightText.color = darkMode ? new Color(1, 1, 1) : new Color(64.0f / 255.0f, 64.0f / 255.0f, 66.0f / 255.0f);
            Background.color = darkMode ? new Color(0.2924528f, 0.2924528f, 0.2924528f) : new Color(1, 1, 1);
        }

        void Update()
        {
            if (Application.isPlaying)
            {
                TimeSpan dTime = DateTime.Now - _lastUpdate;
                
                // Limits weight text updates to at most twice a second.
                if(dTime.TotalSeconds > 0.5)
                {
                    WeightText.text = TranslateText.GetTranslation("Weight: ", "Poids : ") + Conversion.ConvertToCurrentUnitSystemToString(StaticVR_Manager.GetWeight(), Units.Mass_kg, 2, "");
                    _lastUpdate = DateTime.Now;
                }

                // (v + 1) / 2 maps -1..1 to 0..1 anchors, so (0, 0) sits at the centre and (1, -1)
                // at the bottom right.
                cursorGlobal.anchorMin = cursorGlobal.anchorMax = (StaticVR_Manager.ClampCoP(Solvira.Device.Platform.StaticVR.GetCoP()) + Vector2.one) * 0.5f;
                
                // Per-plate cursors appear only for these two device kinds, whose current device
                // is cast to ForcePlateDevice_KFORCEPlates to read the left and right CoP.
                if(DeviceSettings.GetForcePlateDevice() == Solvira.PatientManager.Settings.ForcePlateDevice.SOLVIRA_PLATES || DeviceSettings.GetForcePlateDevice() == Solvira.PatientManager.Settings.ForcePlateDevice.MOTIONVR_PLATES)
                {
                    cursorLeft.gameObject.SetActive(true);
                    cursorRight.gameObject.SetActive(true);
                    cursorLeft.anchorMin = cursorLeft.anchorMax = (StaticVR_Manager.ClampCoP(((ForcePlateDevice_KFORCEPlates)StaticVR_Manager.CurrentForcePlateDevice).GetLeftPlatformCoP()) + Vector2.one) * 0.5f;
                    cursorRight.anchorMin = cursorRight.anchorMax = (StaticVR_Manager.ClampCoP(((ForcePlateDevice_KFORCEPlates)StaticVR_Manager.CurrentForcePlateDevice).GetRightPlatformCoP()) + Vector2.one) * 0.5f;
                }
                else
                {
                    cursorLeft.gameObject.SetActive(false);
                    cursorRight.gameObject.SetActive(false);
                }
            }
            else
            {
                WeightText.color = darkMode ? new Color(1, 1, 1) : new Color(64.0f / 255.0f, 64.0f / 255.0f, 66.0f / 255.0f);
                // In the editor the light background is half transparent, unlike the opaque white
                // set in Start.
                Background.color = darkMode ? new Color(0.2924528f, 0.2924528f, 0.2924528f) : new Color(1, 1, 1, 0.5f);
            }
        }

        public void Tare()
        {
            StaticVR_Manager.Tare();
        }
    }

}
