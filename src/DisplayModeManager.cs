/*
 * Stores the enableSecondScreenDisplay flag as name=value lines in settings.cfg beside the data
 * folder and mirrors it on a SwitchBox. Start resets the switch to 0 and writes false. Each frame,
 * a checked ghost Toggle forces true, then the switch is set from the value read back from the
 * file. The public Set methods write the flag directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayModeManager: MonoBehaviour
{
    public Toggle gpv2_ghost;
    public SwitchBox displayModeSwitch;
    // Start is called before the first frame update
    void Start()
    {
        displayModeSwitch.value = 0;
        AddParameterToSettingFile("enableSecondScreenDisplay", false);
    }

    // Update is called once per frame
    void Update()
    {
        // While the toggle stays on, the file is rewritten every frame.
        if (gpv2_ghost.isOn)
        {
            displayModeSwitch.value = 1;
            AddParameterToSettingFile("enableSecondScreenDisplay", true);
        }

        // The switch follows the file rather than its own value, so the file is read every frame.
        displayModeSwitch.value = (GetBoolParameter("enableSecondScreenDisplay")) ? 1 : 0;
    }

    public void SetSecondDisplayMode(int value)
    {
        if (value == 1)
            SetScreenMode();
        else
            SetVRMode();
    }

    public void SetVRMode()
    {
        AddParameterToSettingFile("enableSecondScreenDisplay", false);
    }

    public void SetScreenMode()
    {
        AddParameterToSettingFile("enableSecondScreenDisplay", true);
    }

    private void AddParameterToSettingFile(string parameterName, bool value)
    {
        string exePath = Application.dataPath + "/../settings.cfg";
        string settingsLine = parameterName + "=" + value.ToString();

        if (!System.IO.File.Exists(exePath))
        {
            System.IO.File.WriteAllLines(exePath, new string[] { settingsLine });
        }
        else
        {
            string[] lines = System.IO.File.ReadAllLines(exePath);

            // UPDATE
            for (int i = 0; i < lines.Length; i++)
            {
                // Only the first line starting with the name is replaced, and the file is
                // rewritten at once.
                if (lines[i].StartsWith(parameterName))
                {
                    lines[i] = settingsLine;
                    System.IO.File.WriteAllLines(exePath, lines);
                    return;
                }

            }

            // NEW PART
            var keepIt = new System.Collections.Generic.List<string>(lines);
            // With no matching line, the setting is appended and all other lines are kept.
            keepIt.Add(settingsLine);
            lines = keepIt.ToArray();

            System.IO.File.WriteAllLines(exePath, lines);
        }

    }

    private bool GetBoolParameter(string parameterName)
    {
        string exePath = Application.dataPath + "/../settings.cfg";
        if (System.IO.File.Exists(exePath))
        {
            string[] lines = System.IO.File.ReadAllLines(exePath);

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].StartsWith(parameterName))
                {
                    // The text after name= is lowered before the check, so the True written by
                    // bool.ToString reads back as true; a missing file or line gives false.
                    return lines[i].Replace(parameterName + "=", "").ToLower().Contains("true");
                }

            }


        }

        return false;

    }
}
