/*
 * Keeps two queues of reusable chunk colliders, regular and single-block, reached through a static
 * Instance set in Awake. Start pre-creates initialAmount regular colliders; single ones are made
 * only on demand. Both Get methods instantiate when their queue is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColliderPool : MonoBehaviour
{
    public int initialAmount = 500;
    private Queue<ChunkCollider> pool = new Queue<ChunkCollider>();
    private Queue<ChunkCollider> poolSingle = new Queue<ChunkCollider>();
    public ChunkCollider chunkColliderPrefab;
    public ChunkCollider chunkColliderSinglePrefab;

    private static ColliderPool instance;



    public static ColliderPool Instance { get { return instance; } }


    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        while (pool.Count < initialAmount)
        {
            var obj = Instantiate(chunkColliderPrefab, transform);
            pool.Enqueue(obj);
        }
    }


    public ChunkCollider GetCollider()
    {
        if (pool.Count > 0)
        {
            return pool.Dequeue();
        }

        return Instantiate(chunkColliderPrefab, transform);
    }

    public ChunkCollider GetSingleCollider()
    {
        if (poolSingle.Count > 0)
        {
            return poolSingle.Dequeue();
        }

        return Instantiate(chunkColliderSinglePrefab, transform);
    }

    public void Return(ChunkCollider col)
    {
        // The collider's isSingleBlock flag, not which Get call produced it, picks the queue.
        col.Disable();
        if (col.isSingleBlock)
        {
            poolSingle.Enqueue(col);
            return;
        }

        pool.Enqueue(col);
    }
}
