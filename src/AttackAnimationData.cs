/*
 * Holds one attack's clip and sound key for each phase, plus a hit box and a contact point
 * relative to the attacker, and draws them as gizmos when Draw is set.
 */
using System;
using UnityEngine;

[Serializable]
public class AttackAnimationData
{
	public string AnticipationSoundKey;
	public AnimationClip Anticipation;

	public string AnticipationHoldSoundKey;
	public AnimationClip AnticipationHold;

	public string AttackSoundKey;
	public AnimationClip Attack;

	public string RecoverSoundKey;
	public AnimationClip Recover;

	public Bounds HitBounds;
	public Vector2 ContactPoint;
	public Vector2 ImpactEffectPoint;
	public bool Draw;

	public Bounds GetFacingHitBounds(Vector3 parentPosition, bool isFlipX)
	{
		Bounds b = HitBounds;

		Vector3 bPos = b.center;
		// Only the centre's x is mirrored and the size is unchanged, e.g. centre (1,2) flipped at
		// parent (5,0) gives (4,2).
		bPos.x *= isFlipX ? -1 : 1;
		b.center = bPos;

		b.center += parentPosition;

		return b;
	}

	public void DrawHitBounds(Vector3 parentPosition, bool isFlipX)
	{
		if (Draw)
		{
			RenderUtil.DrawGizmoBoundsXY(GetFacingHitBounds(parentPosition, isFlipX), Color.red);
			Gizmos.DrawIcon(parentPosition + ContactPoint.XY0(), "WhiteDiamond.png");
		}
	}
}
