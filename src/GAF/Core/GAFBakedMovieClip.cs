/*
 * Movie clip component for the baked objects manager. When state caching is on, it bakes each
 * object's full placement into cached vertices. That placement is the a/b/c/d linear part plus a
 * translation made of the pixel position divided by pixelsPerUnit/scale, the object's offset and
 * the pivot offset. reload installs the delegate creators before the base reload.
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
	/// GAFMovieClip exports animation movie clip into Sprite Renderer objects.
	/// </summary>
    [RequireComponent(typeof(GAFBakedObjectsManager))]
    [AddComponentMenu("GAF/GAFBakedMovieClip")]
    [ExecuteInEditMode]
    public class GAFBakedMovieClip : GAFMovieClipInternal<GAFBakedObjectsManager>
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

                // Pixel-to-unit divisor; for example, pixelsPerUnit 50 and scale 2 give 25, so
                // localPosition.x 100 becomes 4.
                float _InverseScale = settings.pixelsPerUnit / settings.scale;

                // Compute the vertex position
                var _MatrixData = Matrix4x4.identity;
                IGAFObjectImpl _Object = _Objects[_State.id].impl;

                _MatrixData[0, 0] = _State.a;
                _MatrixData[0, 1] = _State.c;
                _MatrixData[1, 0] = _State.b;
                _MatrixData[1, 1] = _State.d;

                // The translation column holds the converted position plus the object offset and
                // the pivot offset; y is negated, so positive y moves down.
                _MatrixData[0, 3] = _State.localPosition.x / _InverseScale + _Object.serializedProperties.offset.x + settings.pivotOffset.x;
                _MatrixData[1, 3] = -_State.localPosition.y / _InverseScale + _Object.serializedProperties.offset.y + settings.pivotOffset.y;
                _MatrixData[2, 3] = 0.0f;

                for (int i = 0; i < _Object.initialVertices.Length; ++i)
                {
                    // Each initial vertex goes through the linear part and then the translation.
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
