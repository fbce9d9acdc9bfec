// Stand-in for NodeCanvas state machines: FSM, FSMOwner, and plain action states and transitions for composing an FSM in code.
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;

namespace NodeCanvas.StateMachines
{
    /// <summary>
    /// A state machine component. Stand-in API: compose it in code by setting startState to an FSMState joined to others
    /// with AddTransition. Each tick the current state's actions run, then its transitions are checked in order: one with
    /// a condition is taken when the condition is true, one without when all the state's actions have ended. A state whose
    /// actions have ended and that has no transitions stops the FSM with Success.
    /// </summary>
    public class FSM : Graph
    {
        public FSMState startState;
        [NonSerialized] private FSMState current;

        public FSMState currentState => current;

        internal override IEnumerable<object> Roots()
        {
            yield return startState;
        }

        internal override void CopyElements(Graph source, Func<object, object> copy)
        {
            startState = (FSMState)copy(((FSM)source).startState);
        }

        internal override void Started()
        {
            Enter(startState);
        }

        internal override void Tick()
        {
            FSMState state = current;
            if (state == null)
            {
                StopGraph();
                return;
            }
            bool finished = true;
            foreach (var action in state.actions)
            {
                if (current != state || !isRunning || isPaused) return;
                if (action != null && action.ExecuteAction(agent, blackboard) == Status.Running) finished = false;
            }
            if (current != state || !isRunning || isPaused) return;
            foreach (var t in state.transitions)
            {
                if (t.condition != null ? t.condition.CheckCondition(agent, blackboard) : finished)
                {
                    Exit();
                    Enter(t.targetState);
                    return;
                }
            }
            if (finished && state.transitions.Count == 0)
            {
                rootStatus = Status.Success;
                StopGraph();
            }
        }

        internal override void Stopped()
        {
            Exit();
        }

        private void Enter(FSMState state)
        {
            current = state;
            if (state != null) state.ResetActions();
        }

        private void Exit()
        {
            if (current != null) current.ResetActions();
            current = null;
        }
    }

    /// <summary>Runs its FSM on this object (see GraphOwner).</summary>
    public class FSMOwner : GraphOwner
    {
        public FSM FSM;

        public override Graph graph => FSM;
    }

    /// <summary>Stand-in API: a state running its ActionTasks side by side until each has ended.</summary>
    public class FSMState : IGraphElement
    {
        public string name;
        public List<ActionTask> actions = new List<ActionTask>();
        public List<FSMTransition> transitions = new List<FSMTransition>();

        public FSMState() { }

        public FSMState(string name, params ActionTask[] actions)
        {
            this.name = name;
            this.actions.AddRange(actions);
        }

        /// <summary>Adds a transition to target, guarded by condition (none: taken when the actions have ended). Returns this state.</summary>
        public FSMState AddTransition(FSMState target, ConditionTask condition = null)
        {
            transitions.Add(new FSMTransition { targetState = target, condition = condition });
            return this;
        }

        internal void ResetActions()
        {
            foreach (var action in actions)
                if (action != null) action.ResetAction();
        }

        public override string ToString() => name;
    }

    /// <summary>Stand-in API: a transition to targetState.</summary>
    public class FSMTransition : IGraphElement
    {
        public ConditionTask condition;
        public FSMState targetState;
    }
}
