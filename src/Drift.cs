/*
 * Pushes the Rigidbody2D in a random direction every ForceTimer seconds of physics time.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class Drift : MonoBehaviour
{
    public float Force      = 2f;
    public float ForceTimer = 0.25f;
    private Rigidbody2D rigidbody2D;
    private float timer;

    void Awake()
    {
        rigidbody2D = GetComponent<Rigidbody2D>();
        ResetTimer();
    }

    void FixedUpdate()
    {
        timer -= Time.deltaTime;
        if(timer <= 0f)
        {
            // insideUnitCircle has length between 0 and 1, so each push ranges from nothing up to
            // Force.
            rigidbody2D.AddForce(Force * Random.insideUnitCircle);
            ResetTimer();
        }
    }

    void ResetTimer()
    {
        timer = ForceTimer;
    }
}
