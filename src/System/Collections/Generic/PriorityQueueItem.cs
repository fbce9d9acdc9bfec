/*
 * Read-only pair of a value and its priority, exposed only through getters.
 */
namespace System.Collections.Generic
{
    public struct PriorityQueueItem<TValue, TPriority>
    {
        TValue _value;
        TPriority _priority;

        /// <summary>
        /// The internal constructor limits item creation to this assembly.
        /// </summary>
        internal PriorityQueueItem(TValue val, TPriority pri)
        {
            this._value = val;
            this._priority = pri;
        }
        public TValue Value
        {
            get { return _value; }
        }
        public TPriority Priority
        {
            get { return _priority; }
        }
    }
}
