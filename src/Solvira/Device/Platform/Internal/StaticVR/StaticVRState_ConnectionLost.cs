/*
 * Repeats the research state under its own state ID, raising the timeout to 60 seconds after base
 * Enter sets it to 15.
 */
namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class StaticVRState_ConnectionLost : StaticVRState_Research
    {
        public override void Enter()
        {
            base.Enter();
            duration = 60;
        }

        public override int GetStateID()
        {
            return (int)StaticVR_Manager.State.ConnectionLost;
        }
    }
}
