/*
 * At start, hides obj when there is no WorldItem or when ChunkId.y*32+y (e.g. 2*32+5=69) is below
 * surfaceLevel.
 */
using UnityEngine;

public class DisableUnderground : MonoBehaviour
{
    public GameObject obj;

    private void Start()
    {
        WorldItem w = GetComponent<WorldItem>();

        if (w == null || (w.chunk.ChunkId.y * 32 + w.y) < Region.Instance.surfaceLevel)
        {
            obj.SetActive(false);
        }
    }
}
