using UnityEngine;

namespace Solvira.Device.Tracker
{
    /// <summary>
    /// Placed under the tracker container, this object is reparented onto the connected tracker at
    /// this index.
    /// </summary>
    public class Tracker : MonoBehaviour
    {
        /// <summary>
        /// The position of the followed tracker among the connected trackers
        /// </summary>
        public uint index;
    }
}
