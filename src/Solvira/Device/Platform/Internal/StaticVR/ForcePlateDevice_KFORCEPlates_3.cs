/*
 * Variant of the plate device that reads its geometry and coefficient from the staticVR_3
 * settings, with its own defaults, and reads the state directly from the state machine. Start and
 * Initialize run the base versions first, so these values replace the base ones.
 */
using System.IO.Ports;
using UnityEngine;
using Solvira.Device.Platform.Internal.StaticVR;
using Solvira.Tools;
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class ForcePlateDevice_KFORCEPlates_3 : ForcePlateDevice_KFORCEPlates
    {
        public override void Start()
        {
            base.Start();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSize ?? new Vector2(138f, 293f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSpace ?? new Vector2(271.6f, 0f);
        }

        public override void Initialize()
        {
            base.Initialize();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSize ?? new Vector2(138f, 293f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSpace ?? new Vector2(271.6f, 0f);
            coefficient = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.coefficent ?? new Vector2(1.1160764f, 1.2310925f);
        }

        /// <summary>
        /// Returns Disabled, logging the reason, when the machine is missing or not running.
        /// Otherwise it casts the current state ID; the base class's Running checks, such as
        /// GetWeight, depend on this value.
        /// </summary>
        public override StaticVR_Manager.State GetState()
        {
            if (_stateMachine == null || _stateMachine.IsRunning() == false)
            {
                if (_stateMachine == null)
                {
                    Debug.LogError("StateMachine null !");
                }
                else if (_stateMachine.IsRunning() == false)
                {
                    Debug.LogError("StateMachine not running !");
                }
                return StaticVR_Manager.State.Disabled;
            }
            // This relies on the state IDs matching the values of StaticVR_Manager.State.
            return (StaticVR_Manager.State)_stateMachine.GetStateID();
        }
    }
}
