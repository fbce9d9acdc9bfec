using DG.Tweening;
using UnityEngine;

public class FadeOut : MonoBehaviour, BELTENIX.IPausable {
    /// <summary>
    /// The safe duration in seconds.
    /// After being spawned the object stays alive for this many seconds before fading
    /// </summary>
    public float SafeDuration = 6f;
    /// <summary>
    /// The fade duration in seconds.
    /// </summary>
    public float FadeDuration = 2f;

    private Sequence fadeOut;

    public BELTENIX.PauseFlags PauseFlags {
        get { return BELTENIX.PauseFlags.World; }
    }

    void Awake () {
        BELTENIX.PauseStack.Instance.AddPausable(this);
    }

    public void Start () {
        // build up the tween sequence that will fade this sprite out
        fadeOut = DOTween.Sequence();
        // Inserting at SafeDuration leaves an empty gap first, so with defaults the sprite is
        // solid 6 s, then fades over 2 s.
        fadeOut.Insert(SafeDuration, GetComponentInChildren<SpriteRenderer>().DOFade(0f, FadeDuration));
        // kill the sprite when the tween is completed
        fadeOut.OnComplete(() => 
        {
            Destroy(gameObject);
        });
    }
    void OnDestroy() {
        BELTENIX.PauseStack.Instance.RemovePausable(this);
    }

    #region IPausable
    public void OnPause() {
        // Pausing the sequence freezes both the wait and the fade, keeping the lifetime in game
        // time.
        fadeOut.Pause();
    }

    public void OnResume() {
        fadeOut.Play();
    }
    #endregion
}
