// Stand-in for NodeCanvas dialogue trees: DialogueTree and DLGNodeBase.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas.DialogueTrees
{
    /// <summary>
    /// A dialogue tree component. Stand-in API: compose it in code by setting primeNode and joining nodes with AddChild.
    /// Starting it runs primeNode (after the OnGraphStarted hook); nodes then run each other through their out
    /// connections, and the tree runs until a node calls StopGraph (or the prime node does not return Running).
    /// </summary>
    public class DialogueTree : Graph
    {
        public DLGNodeBase primeNode;

        internal override IEnumerable<object> Roots()
        {
            yield return primeNode;
        }

        internal override void CopyElements(Graph source, Func<object, object> copy)
        {
            primeNode = (DLGNodeBase)copy(((DialogueTree)source).primeNode);
        }

        internal override void Started()
        {
            Status s = primeNode != null ? primeNode.Execute(agent, blackboard) : Status.Success;
            if (s == Status.Running) return;
            rootStatus = s == Status.Failure || s == Status.Error ? Status.Failure : Status.Success;
            StopGraph();
        }

        internal override void Stopped()
        {
            if (rootStatus == Status.Running) rootStatus = Status.Success;
            ResetNodes();
        }

        internal override void ResetNodes()
        {
            if (primeNode != null) primeNode.Reset();
        }
    }

    /// <summary>A dialogue node, run with the tree's actor (its agent) and blackboard.</summary>
    public abstract class DLGNodeBase : Node
    {
        public DialogueTree DLGTree => graph as DialogueTree;

        public Component finalActor => graph != null ? graph.agent : null;

        public Blackboard finalBlackboard => graph != null ? graph.blackboard : null;
    }
}
