/*
 * Base class for the plate states; it exposes each state's integer ID as a StaticVR_Manager.State
 * value.
 */
using System.Diagnostics.Tracing;
using System.IO.Ports;
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public abstract class StaticVRState : StateMachine.State
    {
        public virtual StaticVR_Manager.State GetState()
        { 
            return (StaticVR_Manager.State)GetStateID();
        }
    }
}
