/*
 * Runs one current State at a time. Each Process call asks that state for its successor and, when
 * a different object comes back, switches to it through SetState. SetState exits the old state,
 * enters the new one, and calls OnNextStep on the old one only after the swap. A null successor
 * stops the machine, and GetStateID then reports the ID of the last state it held. Stop returns
 * null from Process, so it ends the machine on the first Process call after it was entered, and
 * Quit uses the OnNextStep hook at that point to quit the application.
 */
using UnityEngine;

namespace Solvira.Utility
{
    public class StateMachine
    {

        State _currentState;

        /// <summary>
        /// Keeps the ID of the last state exited or entered, so GetStateID still has an answer once
        /// the current state is null.
        /// </summary>
        int _lastID;

        public StateMachine(State defaultState)
        {
            SetState(defaultState);
        }


        public void Process()
        {
            // A stopped machine does nothing here until ForceState sets a state again.
            if (_currentState != null)
            {
                State nextState = _currentState.Process();
                if (nextState != _currentState)
                {
                    SetState(nextState);
                }
            }
        }


        /// <summary>
        /// A target that is the current object is ignored, so a state is never re-entered. Trace:
        /// with current Quit(5) and target null, _lastID becomes 5, Quit.Exit runs, nothing is
        /// entered, _currentState becomes null, then Quit.OnNextStep quits and GetStateID returns
        /// 5.
        /// </summary>
        private void SetState(State targetState)
        {
            if (targetState != _currentState)
            {
                if (_currentState != null)
                {
                    _lastID = _currentState.GetStateID();
                    _currentState.Exit();
                }
                if (targetState != null)
                {
                    targetState.Enter();
                    _lastID = targetState.GetStateID();
                }
                // OnNextStep runs after _currentState is updated, so code in it already sees the
                // machine in the new state.
                State previousState = _currentState;
                _currentState = targetState;
                if (previousState != null)
                {
                    previousState.OnNextStep();
                }
            }
        }

        public void ForceState(State targetState)
        {
            SetState(targetState);
        }

        public bool IsRunning()
        {
            return _currentState != null;
        }

        public int GetStateID()
        {
            return _currentState != null ? _currentState.GetStateID() : _lastID;
        }

        public abstract class State
        {

            private object[] _args;

            public State(params object[] args)
            { 
                _args = args;
            }

            public virtual void Enter()
            {
            }

            /// <summary>
            /// Process state
            /// </summary>
            public virtual State Process()
            {
                return this;
            }

            public virtual void Exit()
            { 
            }

            /// <summary>
            /// Returns this state ID
            /// </summary>
            public virtual int GetStateID()
            {
                return 0;
            }
            
            public virtual void OnNextStep()
            { 
            }

        }




        public class Stop : State
        {
            protected int ID;

            public Stop(int ID) : base()
            {
                this.ID = ID;
            }

            public override State Process()
            {
                return null;
            }

            public override int GetStateID()
            {
                return ID;
            }

        }



        public class Quit : Stop
        {

            public Quit(int ID) : base(ID)
            {
            }

            public override void OnNextStep()
            {
                Debug.Log("APPLICATION.QUIT");
                Application.Quit();
            }
        }


    }
}
