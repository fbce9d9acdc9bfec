// Stand-in for NodeCanvas behaviour trees: BehaviourTree, BehaviourTreeOwner, BTDecorator, BTGuard, and plain node kinds for composing trees in code.
using System;
using System.Collections.Generic;
using NodeCanvas.DialogueTrees;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees
{
    /// <summary>
    /// A behaviour tree component. Stand-in API: compose it in code by setting primeNode to a tree of nodes
    /// (BTSequencer, BTSelector, BTRepeater, BTAction, BTCondition, BTDialogue, decorators with decoratedNode).
    /// Each tick runs the root; when it finishes the tree is reset and runs again next tick (runForever), or stops with
    /// the root's status.
    /// </summary>
    public class BehaviourTree : Graph
    {
        public Node primeNode;
        public bool runForever = true;

        internal override IEnumerable<object> Roots()
        {
            yield return primeNode;
        }

        internal override void CopyElements(Graph source, Func<object, object> copy)
        {
            primeNode = (Node)copy(((BehaviourTree)source).primeNode);
        }

        internal override void Tick()
        {
            if (primeNode == null)
            {
                rootStatus = Status.Resting;
                StopGraph();
                return;
            }
            Status s = primeNode.Execute(agent, blackboard);
            if (!isRunning || isPaused) return;
            rootStatus = s;
            if (s == Status.Running) return;
            if (runForever) primeNode.Reset();
            else StopGraph();
        }

        internal override void Stopped() => ResetNodes();

        internal override void ResetNodes()
        {
            if (primeNode != null) primeNode.Reset();
        }
    }

    /// <summary>Runs its BT on this object (see GraphOwner).</summary>
    public class BehaviourTreeOwner : GraphOwner
    {
        public BehaviourTree BT;

        /// <summary>Given to the tree when it starts: false runs the tree once per StartBehaviour.</summary>
        public bool runForever = true;

        public override Graph graph => BT;

        internal override void BeforeStart(Graph g)
        {
            ((BehaviourTree)g).runForever = runForever;
        }
    }

    /// <summary>A node with at most one child, decoratedConnection.</summary>
    public abstract class BTDecorator : Node
    {
        public Connection decoratedConnection => outConnections.Count > 0 ? outConnections[0] : null;

        /// <summary>Stand-in API: the decorated child.</summary>
        public Node decoratedNode
        {
            get => decoratedConnection?.targetNode;
            set
            {
                outConnections.Clear();
                if (value != null) AddChild(value);
            }
        }
    }

    public static class BTGuard
    {
        public enum GuardMode
        {
            ReturnFailure,
            WaitUntilReleased,
        }
    }

    /// <summary>Stand-in API: base of the composites; runs its children in order, from where it left off.</summary>
    public abstract class BTComposite : Node
    {
        [NonSerialized] protected int current;

        protected BTComposite(Node[] children)
        {
            if (children != null)
                foreach (var child in children) AddChild(child);
        }

        protected override void OnReset()
        {
            current = 0;
        }
    }

    /// <summary>Stand-in API: Success when every child succeeds, Failure at the first that fails.</summary>
    public class BTSequencer : BTComposite
    {
        public BTSequencer() : base(null) { }

        public BTSequencer(params Node[] children) : base(children) { }

        protected override Status OnExecute(Component agent, Blackboard blackboard)
        {
            for (; current < outConnections.Count; current++)
            {
                Status s = outConnections[current].Execute(agent, blackboard);
                if (s == Status.Running) return Status.Running;
                if (s == Status.Failure || s == Status.Error) return Status.Failure;
            }
            return Status.Success;
        }
    }

    /// <summary>Stand-in API: Success at the first child that succeeds, Failure when every child fails.</summary>
    public class BTSelector : BTComposite
    {
        public BTSelector() : base(null) { }

        public BTSelector(params Node[] children) : base(children) { }

        protected override Status OnExecute(Component agent, Blackboard blackboard)
        {
            for (; current < outConnections.Count; current++)
            {
                Status s = outConnections[current].Execute(agent, blackboard);
                if (s == Status.Running) return Status.Running;
                if (s == Status.Success) return Status.Success;
            }
            return Status.Failure;
        }
    }

    /// <summary>Stand-in API: runs its child again each time it finishes; repeatTimes 0 repeats forever, otherwise returns the last result.</summary>
    public class BTRepeater : BTDecorator
    {
        public int repeatTimes;
        [NonSerialized] private int done;

        public BTRepeater() { }

        public BTRepeater(Node child, int repeatTimes = 0)
        {
            decoratedNode = child;
            this.repeatTimes = repeatTimes;
        }

        protected override Status OnExecute(Component agent, Blackboard blackboard)
        {
            if (decoratedConnection == null) return Status.Resting;
            Status s = decoratedConnection.Execute(agent, blackboard);
            if (s == Status.Running) return Status.Running;
            decoratedConnection.ResetConnection();
            done++;
            return repeatTimes > 0 && done >= repeatTimes ? s : Status.Running;
        }

        protected override void OnReset()
        {
            done = 0;
        }
    }

    /// <summary>Stand-in API: runs an ActionTask; Running until it ends, then its result.</summary>
    public class BTAction : Node
    {
        public ActionTask action;

        public BTAction() { }

        public BTAction(ActionTask action) { this.action = action; }

        protected override Status OnExecute(Component agent, Blackboard blackboard) => action != null ? action.ExecuteAction(agent, blackboard) : Status.Resting;

        protected override void OnReset()
        {
            if (action != null) action.ResetAction();
        }

        public override string name => action != null ? action.ToString() : base.name;
    }

    /// <summary>Stand-in API: Success or Failure from a ConditionTask, checked each tick; with waitUntilTrue, Running until it is true.</summary>
    public class BTCondition : Node
    {
        public ConditionTask condition;
        public bool waitUntilTrue;

        public BTCondition() { }

        public BTCondition(ConditionTask condition, bool waitUntilTrue = false)
        {
            this.condition = condition;
            this.waitUntilTrue = waitUntilTrue;
        }

        protected override Status OnExecute(Component agent, Blackboard blackboard)
        {
            if (condition == null) return Status.Resting;
            if (condition.CheckCondition(agent, blackboard)) return Status.Success;
            return waitUntilTrue ? Status.Running : Status.Failure;
        }

        public override string name => condition != null ? condition.ToString() : base.name;
    }

    /// <summary>Stand-in API: runs a DialogueTree with the tree's agent and blackboard; Running until it stops, then Success (Failure if it failed).</summary>
    public class BTDialogue : Node
    {
        public DialogueTree dialogue;
        [NonSerialized] private bool started;

        public BTDialogue() { }

        public BTDialogue(DialogueTree dialogue) { this.dialogue = dialogue; }

        protected override Status OnExecute(Component agent, Blackboard blackboard)
        {
            if (dialogue == null) return Status.Failure;
            if (!started)
            {
                started = true;
                dialogue.StartGraph(agent, blackboard);
            }
            if (dialogue.isRunning) return Status.Running;
            return dialogue.rootStatus == Status.Failure || dialogue.rootStatus == Status.Error ? Status.Failure : Status.Success;
        }

        protected override void OnReset()
        {
            if (started && dialogue != null) dialogue.StopGraph();
            started = false;
        }
    }
}
