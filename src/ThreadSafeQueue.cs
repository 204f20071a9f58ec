using System.Collections.Generic;

/// <summary>
/// A queue shared between the main thread and the chunk worker threads; every access is locked.
/// </summary>
public class ThreadSafeQueue<T>
{
    private readonly Queue<T> queue = new Queue<T>();

    public int Count
    {
        get
        {
            lock (queue)
            {
                return queue.Count;
            }
        }
    }

    public void Enqueue(T item)
    {
        lock (queue)
        {
            queue.Enqueue(item);
        }
    }

    /// <summary>
    /// Returns default(T) when the queue is empty.
    /// </summary>
    public T Dequeue()
    {
        lock (queue)
        {
            return queue.Count > 0 ? queue.Dequeue() : default(T);
        }
    }
}
