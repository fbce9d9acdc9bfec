/*
 * Sets up this object's Animator from a GAF asset timeline and passes frame updates to Target,
 * which must be assigned before they arrive.
 */
using GAF.Core;

using UnityEngine;

using GAFInternal.Core;
using GAFInternal.Assets;


public class GAFForwarder : MonoBehaviour
{
	public GAFBakedAnimator Target;

	public void initialize(GAFAnimationAssetInternal _Asset, int _TimelineID)
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			// Skips transform updates while culled; without an Animator, initialize does nothing.
			animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
			animator.runtimeAnimatorController = _Asset.getAnimatorController(_TimelineID);
		}
	}


	public void updateToFrameAnimator(int _FrameNumber)
	{
		Target.updateToFrameAnimator(_FrameNumber);
	}

	public void updateToFrameAnimatorWithRefresh(int _FrameNumber)
	{
		Target.updateToFrameAnimatorWithRefresh(_FrameNumber);
	}

}
