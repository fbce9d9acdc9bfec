/*
 * Moves every child along x at Speed units per second. When a child leaves a band Extents.x wide
 * centered on this transform, it wraps by that width, so a row of tiles scrolls without end.
 * Subclasses can override Speed.
 */
using UnityEngine;

public class ScrollingBackground : MonoBehaviour
{
    public Vector3 Extents = Vector3.one;
    public float BaseSpeed = 0.05f;

    protected virtual float Speed { get { return BaseSpeed; } }

    protected float RadiusX { get { return Extents.x / 2f; } }

	void Update ()
    {
	    foreach (Transform child in transform)
	    {
	        child.position += new Vector3(Speed * Time.deltaTime, 0, 0);
	        if (Speed > 0)
	        {
	            // With Extents.x 10 and the center at 0, a child at 5.2 moving right jumps to
	            // -4.8; the loop also handles moves larger than one width.
	            while (child.position.x > transform.position.x + RadiusX)
	            {
	                child.position -= new Vector3(Extents.x, 0, 0);
	            }
	        }
	        else
	        {
                // A speed of zero takes this branch and wraps only children already past the left
                // edge.
                while (child.position.x < transform.position.x - RadiusX)
                {
	                child.position += new Vector3(Extents.x, 0, 0);
	            }
	        }
	    }
	}

    void OnDrawGizmos() {
        RenderUtil.DrawGizmoBoundsXY(new Bounds(transform.position, Extents), Color.blue);
    }
}
