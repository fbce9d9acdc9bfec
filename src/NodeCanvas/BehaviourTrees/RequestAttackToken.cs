/*
 * A decorator that makes the child Enemy hold attack tokens before it may run. Once RequestTokens
 * grants them, the enemy taunts and the child runs on every tick until the node resets, and the
 * reset gives the tokens back. While tokens are refused, GuardMode picks Failure or Running.
 * Enemies with no token holder run the child freely.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.BehaviourTrees
{
	[Category("BELTENIX - AI")]
	[Name("Request Attack Token")]
	[Description("Protect the decorated child from running until this agent can acquire an attack token from the battle.")]
	public class RequestAttackToken : BTDecorator
	{
		public int RequiredTokens = 1;
        public BTGuard.GuardMode GuardMode;
        
        /// <summary>
        /// Set from the moment tokens are granted until OnReset releases them.
        /// </summary>
        private bool tokensAcquired;
        
        private Enemy enemy;

		protected override Status OnExecute(Component agent, Blackboard blackboard) {
            
            if ( decoratedConnection == null ) {
				return Status.Resting;
			}

            // The component is fetched each tick, and OnReset uses this cached one to release the
            // tokens.
            enemy = agent.GetComponent<Enemy>();
            if (enemy == null) {
                return Error("Request Attack Token must be applied to an enemy agent");
            }

            if (enemy.TokenHolder == null) {
                return decoratedConnection.Execute();
            }

            if (tokensAcquired) {
                return decoratedConnection.Execute(agent, blackboard);
            }

            tokensAcquired = enemy.TokenHolder.RequestTokens(RequiredTokens);

            if (tokensAcquired) {
                // The taunt happens only on the tick the tokens are won, not on the later ticks
                // that already hold them.
                enemy.Taunt();
                return decoratedConnection.Execute(agent, blackboard);
            }

            switch (GuardMode) {
                case BTGuard.GuardMode.ReturnFailure:
                    return Status.Failure;
                
                case BTGuard.GuardMode.WaitUntilReleased:
                default:
                    return Status.Running;
            }
        }
        
        protected override void OnReset() {
            base.OnReset();
            
            // Tokens go back only if they were taken, so a reset without a grant leaves the holder
            // untouched.
            if (tokensAcquired) {
                enemy.TokenHolder.ReleaseTokens(RequiredTokens);
            }

            tokensAcquired = false;
        }
    }
}
