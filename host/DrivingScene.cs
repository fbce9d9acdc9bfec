using UnityEngine;

namespace Host
{
    /// <summary>The driving room "Highway": the road, the driving grid, the car and what drives on it.</summary>
    public static class DrivingScene
    {
        public static void BuildRoom(Transform roomRoot)
        {
        }
    }
}
