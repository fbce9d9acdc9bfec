/*
 * Serializable texture resource with no members of its own, all inherited.
 */
using System;
using GAFInternal.Assets;

namespace GAF.Assets
{
    [System.Serializable]
    public class GAFTexturesResource : GAFTexturesResourceInternal
    {
    }
}
