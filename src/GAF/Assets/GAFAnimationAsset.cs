/*
 * Serializable animation asset with no members of its own, all inherited.
 */
using System;
using GAFInternal.Assets;

namespace GAF.Assets
{

    [Serializable]
    public class GAFAnimationAsset : GAFAnimationAssetInternal
    {
    }
}
