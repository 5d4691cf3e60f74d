namespace Solvira.Device.Platform.Internal.MotionVR
{
    /// <summary>
    /// Connection state of the motion platform, used as the state IDs of the manager's state
    /// machine. 0 (no member) is a stopped or absent machine, shown as disconnected.
    /// </summary>
    public enum State
    {
        Initialization = 1,
        Searching = 2,
        Running = 3,
        ConnectionLost = 4
    }
}
