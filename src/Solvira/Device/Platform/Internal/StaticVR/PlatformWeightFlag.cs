using System;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// The four sensors of one plate, one bit each; the other members combine them.
    /// </summary>
    [Flags]
    public enum PlatformWeightFlag
    {
        FrontLeft = 1,
        FrontRight = 2,
        RearLeft = 4,
        RearRight = 8,
        Front = FrontLeft | FrontRight,
        Rear = RearLeft | RearRight,
        Right = FrontRight | RearRight,
        Total = Front | Rear
    }
}
