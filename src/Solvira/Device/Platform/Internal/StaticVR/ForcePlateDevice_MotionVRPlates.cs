/*
 * Variant of the plate device that takes its geometry and coefficient from the motionVR settings.
 * Its defaults equal the base class's, and because base Start and Initialize run first, these
 * values replace the base ones.
 */
using UnityEngine;
using Solvira.Tools;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class ForcePlateDevice_MotionVRPlates : ForcePlateDevice_KFORCEPlates
    {
        public override void Start()
        {
            base.Start();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.platformSize ?? new Vector2(215f, 360f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.platformSpace ?? new Vector2(277f, 0f);
        }

        /// <summary>
        /// base.Initialize also closes both plates before these settings are applied.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.platformSize ?? new Vector2(215f, 360f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.platformSpace ?? new Vector2(277f, 0f);
            coefficient = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.coefficent ?? new Vector2(1.340599f, 1.512605f);
        }
    }
}
