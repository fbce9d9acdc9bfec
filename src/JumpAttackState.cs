/*
 * Non-generic jump attack over Brute and JumpAttackData.
 */
using DG.Tweening;
using BELTENIX;
using BELTENIX.Steering;
using UnityEngine;

public class JumpAttackState : JumpAttackState<Brute, JumpAttackData> {
    public JumpAttackState(Brute owner, JumpAttackData attackData)
        : base(owner, attackData) {
    }
}
