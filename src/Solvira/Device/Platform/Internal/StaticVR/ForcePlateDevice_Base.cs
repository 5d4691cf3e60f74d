using Solvira.Utility;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// A force plate device driven by StaticVR_Manager: the manager calls Start, Initialize and
    /// Activate once, then Update each frame. The life cycle runs in the state machine, which
    /// stays null until Activate.
    /// </summary>
    public abstract class ForcePlateDevice_Base
    {
        internal PlatformModel _platformModelSettings = new PlatformModel();
        protected StateMachine _stateMachine;

        public virtual void Start()
        {
        }

        public virtual void Initialize()
        {
        }

        public abstract void Activate();

        public abstract void Update();

        public abstract void Tare();

        public abstract void ForcedClosure();

        public abstract bool QuitAllowed(bool silentMode = false);

        public abstract Vector2 GetCoP();

        public abstract Vector2 GetRealCoP();

        public abstract Vector2 GetFlexibleModeCoP();

        public abstract Vector2 GetOldFlexibleModeCoP();

        public abstract float GetWeight();

        /// <summary>
        /// The state machine's state ID; Disabled while there is no machine. A stopped machine
        /// keeps reporting the ID it stopped with.
        /// </summary>
        public virtual StaticVR_Manager.State GetState()
        {
            return (StaticVR_Manager.State)(_stateMachine?.GetStateID() ?? (int)StaticVR_Manager.State.Disabled);
        }

        /// <summary>
        /// Size of the support holding both plates, in millimetres.
        /// </summary>
        public Vector2 GetSize()
        {
            return _platformModelSettings.GetSupportSize();
        }

        /// <summary>
        /// Converts a CoP in [-1,1] over the support into millimetres from the support's centre.
        /// </summary>
        protected Vector2 RealCoP(Vector2 coP)
        {
            Vector2 halfSupport = _platformModelSettings.GetSupportSize() * 0.5f;
            return new Vector2(coP.x * halfSupport.x, coP.y * halfSupport.y);
        }
    }
}
