using System;
using UnityEngine;

namespace BELTENIX.UI.Hud
{
    /// <summary>
    /// A completion animation prefab the HUD instantiates for a queued heart or super piece.
    /// </summary>
    public interface IPieceCompletion
    {
        Transform transform { get; }
        GameObject gameObject { get; }

        void PlayCompletionAnimation(Hud.CompletionAnimationInfo info, Action<Hud.CompletionAnimationInfo> callback);
    }
}
