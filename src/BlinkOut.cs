/*
 * Adds frame time to a timer and, once it passes SafeDuration, blinks the SpriteRenderers found in
 * its children: slowly for one BlinkDuration, then fast for a second one, and then destroys the
 * object. Pausing disables the component, which freezes the timer.
 */
using DG.Tweening;
using UnityEngine;

// Blinks on and off to indicate a touch is about to expire.
public class BlinkOut : MonoBehaviour, BELTENIX.IPausable
{
    private const float BLINK_PERIOD_SLOW = 0.25f;
    private const float BLINK_PERIOD_FAST = 0.15f;

    public float SafeDuration = 4f;
    public float BlinkDuration = 1.5f;

    private float timer;

    public BELTENIX.PauseFlags PauseFlags {
        get { return BELTENIX.PauseFlags.World; }
    }

    void Awake()
    {
        BELTENIX.PauseStack.Instance.AddPausable(this);
        timer = 0f;
    }

    void Update()
    {
        timer += Time.deltaTime;
        // The largest threshold is tested first so later phases win; with the defaults, slow
        // blinking starts at 4 s, fast at 5.5 s, and destruction at 4 + 2 × 1.5 = 7 s.
        if (timer >= SafeDuration + 2f * BlinkDuration)
        {
            // destroy the game object
            Destroy(gameObject);
        }
        else if (timer >= SafeDuration + BlinkDuration)
        {
            foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
            {
                // Sprites show only in the second half of each period: 5.6 % 0.15 ≈ 0.05, below
                // 0.075, so they are hidden.
                spriteRenderer.enabled = timer%BLINK_PERIOD_FAST > BLINK_PERIOD_FAST/2;
            }
        }
        else if (timer >= SafeDuration)
        {
            foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.enabled = timer%BLINK_PERIOD_SLOW > BLINK_PERIOD_SLOW/2;
            }
        }
    }

    void OnDestroy()
    {
        BELTENIX.PauseStack.Instance.RemovePausable(this);
    }

    public void OnPause() {
        // With the component disabled, Update no longer runs.
        enabled = false;
    }

    public void OnResume() {
        enabled = true;
    }
}
