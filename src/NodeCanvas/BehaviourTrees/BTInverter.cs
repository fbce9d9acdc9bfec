/*
 * A decorator that swaps Success and Failure from its child and passes any other status through
 * unchanged, so a Running child keeps the inverter running; with no child it returns Resting.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees {
    [Category("Decorators")]
    [Name("Inverter")]
    [Description("Invert the decorated node. Success to Failure and Failure to Success.")]
    public class BTInverter : BTDecorator {
        protected override Status OnExecute()
        {
            if ( decoratedConnection == null )
                return Status.Resting;

            status = decoratedConnection.Execute();
            if ( status == Status.Success )
                return Status.Failure;

            if ( status == Status.Failure )
                return Status.Success;

            return status;
        }
    }
}
