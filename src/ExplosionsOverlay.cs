/*
 * Spawns a timed burst of explosion animations at random points in a rectangle around this object,
 * then turns itself off once spawning has ended and no spawned explosion is still alive. Awake
 * leaves the component disabled, so nothing runs until Begin resets the counters and enables it.
 * Update spreads Count spawns evenly over Duration. Each spawned animator stays in a list until a
 * coroutine removes and destroys it one clip length later.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ExplosionsOverlay : MonoBehaviour {
    public float Duration = 2f;
    public int Count = 20;
    public float SizeX = 1f;
    public float SizeY = 1f;
    
    public string SoundKey;
    public AnimationClip ExplosionClip;
    public Animator Explosion;
    
    private float timer;
    private float endTime;
    private int explosionsCreated;
    private float timeBetweenExplosions;
    private List<Animator> explosionsAlive;
    
    private void Awake() {
        // The spacing is computed once in Awake, so later changes to Duration or Count do not
        // affect it; for example, 2 seconds over 20 explosions gives 0.1 seconds.
        timeBetweenExplosions = Duration / Count;
        explosionsAlive = new List<Animator>();
        ResetCounters();
        enabled = false;
    }
    
    private void ResetCounters() {
        timer = 0f;
        // Spawning stops one interval early because each explosion is created at the start of its
        // interval, which keeps the total near Count.
        endTime = Duration - timeBetweenExplosions;
        explosionsCreated = 0;
    }
    
    public void Begin() {
        ResetCounters();
        enabled = true;
    }
    
    private void Update() {
        if (timer <= endTime) {
            timer += Time.deltaTime;
            // This is the number still owed. With a 0.1 interval, a timer of 0.35 and 3 created,
            // ceil(0.5) adds 1; a long frame can add several at once.
            int desiredCount = Mathf.CeilToInt((timer - explosionsCreated * timeBetweenExplosions) / timeBetweenExplosions);
            for (int i = 0; i < desiredCount; i ++) {
                CreateExplosion();
            }
        }
        
        // The component stays enabled after spawning ends until every tracked explosion has been
        // removed.
        if (timer >= endTime && explosionsAlive.Count <= 0) {
            enabled = false;
        }
    }
    
    private void CreateExplosion() {
        // Offsets are uniform within plus or minus SizeX and SizeY around the parent's local
        // origin.
        Vector3 explosionPosition = new Vector3(Random.Range(-SizeX, SizeX), Random.Range(-SizeY, SizeY), -0.01f);
        Animator explosionAnimator = Instantiate(Explosion, Vector3.zero, Quaternion.identity) as Animator;
        explosionAnimator.transform.SetParent(transform);
        explosionAnimator.transform.localPosition = explosionPosition;
        explosionAnimator.Play(ExplosionClip.name);
        explosionsAlive.Add(explosionAnimator);
        ++explosionsCreated;
        
        if (!string.IsNullOrEmpty(SoundKey))
            Audio.PostEvent(SoundKey, gameObject);
        
        // Each explosion is removed after exactly one clip length, independent of the burst timer.
        StartCoroutine(RemoveOnDone(ExplosionClip.length, explosionAnimator));
    }
    
    private IEnumerator RemoveOnDone(float delay, Animator explosionAnimator) {
        yield return new WaitForSeconds(delay);
        explosionsAlive.Remove(explosionAnimator);
        Destroy(explosionAnimator.gameObject);
    }
}
