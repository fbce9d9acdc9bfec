/*
 * Sets the facing direction of a character held in the blackboard. The mode picks which component
 * gets the call, Npc or Entity, and the action then succeeds at once.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [Name("Set Facing Direction")]
    public class SetFacingDirection : ActionTask {
        public BBGameObject Character;

        public BBVector2 Direction;

        public CharacterType CharacterMode = CharacterType.Npc;

        protected override string info {
            get { return "Set Facing Direction"; }
        }

        protected override void OnExecute() {
            // The object must have the component that matches the mode; Npc is the default.
            if (CharacterMode == CharacterType.Npc) {
                Character.value.GetComponent<Npc>().SetFacingDirection(Direction.value);

            } else {
                Character.value.GetComponent<Entity>().SetFacingDirection(Direction.value);
            }

            EndAction(true);
        }

        public enum CharacterType {
            Entity,
            Npc
        }
    }
}
