/*
 * Node with a float priority and int queue index, restricted setters.
 */
namespace Priority_Queue
{
    public class FastPriorityQueueNode
    {
        public float Priority { get; protected internal set; }
        public int QueueIndex { get; internal set; }
    }
}
