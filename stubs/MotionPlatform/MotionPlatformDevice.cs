// Stands in for the motion platform (the tilting device and its link): it takes the hardware
// modifiers it is sent (pitch and roll in degrees, heave in millimetres), keeps the pose and
// reports it. The host plugs or unplugs it with Plugged.
using System;

namespace MotionPlatform
{
    /// <summary>
    /// The one motion platform of the machine, found by a search while it is plugged in.
    /// </summary>
    public class MotionPlatformDevice
    {
        private static readonly MotionPlatformDevice _device = new MotionPlatformDevice();

        /// <summary>
        /// Host side: whether the platform is plugged in.
        /// </summary>
        public static bool Plugged = true;

        /// <summary>
        /// The platform when plugged in, else null.
        /// </summary>
        public static MotionPlatformDevice Find()
        {
            return Plugged ? _device : null;
        }

        public bool IsConnected => Plugged;

        /// <summary>
        /// Pose in degrees (pitch: front +, roll: right +).
        /// </summary>
        public float PitchDegrees { get; private set; }
        public float RollDegrees { get; private set; }

        /// <summary>
        /// Heave in millimetres (top +).
        /// </summary>
        public float HeaveMillimetres { get; private set; }

        /// <summary>
        /// Moves the platform to the pose; ignored while unplugged.
        /// </summary>
        public void SetPose(float pitchDegrees, float rollDegrees, float heaveMillimetres)
        {
            if (!Plugged)
            {
                return;
            }
            PitchDegrees = pitchDegrees;
            RollDegrees = rollDegrees;
            HeaveMillimetres = heaveMillimetres;
        }

        /// <summary>
        /// Writes the pose on the console and returns the line.
        /// </summary>
        public string Report()
        {
            string line = $"[MotionPlatform] pitch {PitchDegrees:F2} deg, roll {RollDegrees:F2} deg, heave {HeaveMillimetres:F1} mm";
            Console.WriteLine(line);
            return line;
        }
    }
}
