/*
 * Animator component for the plain objects manager, which can precompute object vertices. reload
 * installs the delegate creators before the base reload runs. When state caching is on, setState
 * stores each object's vertices after applying the state's linear transform. When caching is off,
 * it sets them to null.
 */
using System.Collections.Generic;
using GAFInternal.Core;
using GAF.Objects;
using GAFInternal.Data;
using GAFInternal.Objects;
using UnityEngine;

namespace GAF.Core
{
    /// <summary>
	/// GAFAnimator runs animation. It renders using Unity's MeshRenderer.
	/// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(GAFObjectsManager))]
    [AddComponentMenu("GAF/GAFAnimator")]
    public class GAFAnimator : GAFAnimatorInternal<GAF.Objects.GAFObjectsManager>
    {

        public override void reload()
        {
            GAFCustomDelegateCreator.Init();
            base.reload();
        }

        protected override void setState(ref GAFObjectStateData _State, Dictionary<uint, IGAFObject> _Objects)
        {
            if (settings.cacheStates)
            {
                _State.vertices = new Vector3[4];

                var _MatrixData = Matrix4x4.identity;
                IGAFObjectImpl _Object = _Objects[_State.id].impl;

                // Only the 2x2 linear part is set, so x' = a·x + c·y and y' = b·x + d·y with no
                // translation; for example, a=2, d=1, b=c=0 doubles every x.
                _MatrixData[0, 0] = _State.a;
                _MatrixData[0, 1] = _State.c;
                _MatrixData[1, 0] = _State.b;
                _MatrixData[1, 1] = _State.d;

                for (int i = 0; i < _Object.initialVertices.Length; ++i)
                {
                    _State.vertices[i] = _MatrixData.MultiplyPoint3x4(_Object.initialVertices[i]);
                }
            }
            else
            {
                // With caching off, any previously stored vertices are dropped.
                _State.vertices = null;
            }
        }
    }
}
