namespace Solvira.Device.Platform.Internal
{
    /// <summary>
    /// How a device is used: Disabled, searched for a while and given up (Optionnal), or
    /// searched until found (Required).
    /// </summary>
    public enum Usage
    {
        Disabled,
        Optionnal,
        Required
    }
}
