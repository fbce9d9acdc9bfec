using UnityEngine;

namespace BELTENIX.World
{
    /// <summary>
    /// A scene object tied to the world object prefab that stands for it.
    /// </summary>
    public abstract class IndexableBase<T> : MonoBehaviour where T : WorldObject
    {
        public T Node;

        public virtual void UpdateNode(T node)
        {
            Node = node;
        }
    }
}
