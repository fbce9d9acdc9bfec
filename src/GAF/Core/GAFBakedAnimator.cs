/*
 * Animator component for the baked objects manager. Like the plain animator, it caches transformed
 * vertices when state caching is on, but its matrix also carries a translation. That translation
 * is the object's position converted from pixels, plus the object's offset and the pivot offset.
 * reload installs the delegate creators before the base reload.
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
	/// GAFBakedAnimator runs animation. It renders using Unity's MeshRenderer.
	/// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(GAFBakedObjectsManager))]
    [AddComponentMenu("GAF/GAFBakedAnimator")]
    public class GAFBakedAnimator : GAFAnimatorInternal<GAF.Objects.GAFBakedObjectsManager>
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

                // This converts pixels to units: with pixelsPerUnit 100 and scale 1 it is 100, so
                // a localPosition.x of 50 becomes 0.5.
                float _InverseScale = settings.pixelsPerUnit / settings.scale;

                var _MatrixData = Matrix4x4.identity;
                IGAFObjectImpl _Object = _Objects[_State.id].impl;

                // Compute the vertex position
                _MatrixData[0, 0] = _State.a;
                _MatrixData[0, 1] = _State.c;
                _MatrixData[1, 0] = _State.b;
                _MatrixData[1, 1] = _State.d;

                _MatrixData[0, 3] = _State.localPosition.x / _InverseScale + _Object.serializedProperties.offset.x + settings.pivotOffset.x;
                // Y is negated, so a positive localPosition.y moves the vertices down.
                _MatrixData[1, 3] = -_State.localPosition.y / _InverseScale + _Object.serializedProperties.offset.y + settings.pivotOffset.y;
                // There is no z offset, so z passes through unchanged from each initial vertex.
                _MatrixData[2, 3] = 0.0f;

                for (int i = 0; i < _Object.initialVertices.Length; ++i)
                {
                    // MultiplyPoint3x4 applies the linear part and then adds the translation
                    // column.
                    _State.vertices[i] = _MatrixData.MultiplyPoint3x4(_Object.initialVertices[i]);
                }
            }
            else
            {
                _State.vertices = null;
            }
        }
    }
}
