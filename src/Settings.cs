using UnityEngine;

/// <summary>
/// Reads settings.cfg, the name=value lines that DisplayModeManager writes one folder above
/// Application.dataPath.
/// </summary>
public static class Settings
{
    /// <summary>
    /// True when the file holds a line for this name.
    /// </summary>
    public static bool Exists(string name)
    {
        return GetValue(name) != null;
    }

    /// <summary>
    /// True when the value of the name reads "true" in any case; a missing name gives false.
    /// </summary>
    public static bool GetBool(string name)
    {
        return GetValue(name)?.Trim().ToLower() == "true";
    }

    private static string GetValue(string name)
    {
        string path = Application.dataPath + "/../settings.cfg";
        if (!System.IO.File.Exists(path))
        {
            return null;
        }

        foreach (string line in System.IO.File.ReadAllLines(path))
        {
            if (line.StartsWith(name + "="))
            {
                return line.Substring(name.Length + 1);
            }
        }
        return null;
    }
}
