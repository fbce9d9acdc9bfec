/*
 * Binds an item to one serialized data object of type T and returns that same object through both
 * the typed and the base ItemData property.
 */
using UnityEngine;

namespace BELTENIX.Items
{
    public abstract class Item<T> : Item where T : ItemData, new()
    {
        [SerializeField]
        T data = new T();

        protected Item()
        {
        }

        public T ConcreteData
        {
            get { return data; }
        }

        public override ItemData Data
        {
            get { return data; }
        }
    }
}
