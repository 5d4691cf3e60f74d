using UnityEngine;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// The two plates side by side on one support: each plate's size, and the spacing between the
    /// plates' centres (x across, y along the feet). Lengths are in millimetres.
    /// </summary>
    public class PlatformModel
    {
        public Vector2 platformSize = new Vector2(215f, 360f);
        public Vector2 platformSpace = new Vector2(277f, 0f);

        /// <summary>
        /// Size of the support that holds both plates.
        /// </summary>
        public Vector2 GetSupportSize()
        {
            return new Vector2(platformSize.x + platformSpace.x, platformSize.y + platformSpace.y);
        }

        /// <summary>
        /// Combines the feet's CoPs, each in [-1,1] over its own plate, into one CoP in [-1,1] over
        /// the support, weighting each foot by its weight. The left plate sits at minus half the
        /// spacing and the right plate at plus half of it. No weight gives zero.
        /// </summary>
        public Vector2 ComputeCoP(Vector2 leftCoP, float leftWeight, Vector2 rightCoP, float rightWeight)
        {
            float totalWeight = leftWeight + rightWeight;
            if (totalWeight == 0f)
            {
                return Vector2.zero;
            }

            Vector2 halfPlate = platformSize * 0.5f;
            Vector2 left = new Vector2(leftCoP.x * halfPlate.x, leftCoP.y * halfPlate.y) - platformSpace * 0.5f;
            Vector2 right = new Vector2(rightCoP.x * halfPlate.x, rightCoP.y * halfPlate.y) + platformSpace * 0.5f;
            Vector2 coP = (left * leftWeight + right * rightWeight) / totalWeight;

            Vector2 halfSupport = GetSupportSize() * 0.5f;
            return new Vector2(coP.x / halfSupport.x, coP.y / halfSupport.y);
        }
    }
}
