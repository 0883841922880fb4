/*
 * Implements a blocking queue for passing objects between threads: Produce adds an item and wakes
 * one waiting consumer, and Consume blocks until an item exists. Both lock the same object, and
 * null items are queued like any other.
 */
using System.Collections.Generic;
using System.Collections;

namespace Cyvarix.Crafting.Cutter.Details
{
    public class ProducerConsumer
    {
        readonly private object listLock = new();
        private Queue queue = new();
        public void Produce(object o)
        {
            lock (listLock)
            {
                queue.Enqueue(o);
                // With no consumer waiting, the item simply stays queued for the next Consume.
                Monitor.Pulse(listLock);
            }
        }
        public object Consume()
        {
            lock (listLock)
            {
                // Checked in a loop because a woken thread must confirm an item is still there
                // before dequeuing.
                while (queue.Count == 0)
                {
                    Monitor.Wait(listLock);
                }
                return queue.Dequeue();
            }
        }
    }
}
