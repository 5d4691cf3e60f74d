namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// Part of the weight read on both plates: the front or rear of both feet, one foot, or all.
    /// </summary>
    public enum WeightFlag
    {
        Total,
        Front,
        Rear,
        Left,
        Right
    }
}
