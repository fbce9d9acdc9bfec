using UnityEngine;

namespace BELTENIX.Battles
{
    public class AILocation : MonoBehaviour
    {
        public void OnDrawGizmos()
        {
            // Marks this position in the scene view with a blue diamond.
            Gizmos.DrawIcon(transform.position, "BlueDiamond.png");
        }
    }
}
