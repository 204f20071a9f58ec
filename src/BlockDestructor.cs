/*
 * Removes the blocks at markedBlocks offsets from the block under this position plus center.
 * Blocks for which GetBlocked is true are skipped. Inverted mirrors both center and the offsets
 * horizontally.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockDestructor : MonoBehaviour
{
    [HideInInspector] public List<MarkedBlock> markedBlocks = new List<MarkedBlock>();
    [HideInInspector] public Vector3 center = new Vector3(0.25f, 0.25f);

    public void Activate(bool inverted = false)
    {
        var v = center;
        if (inverted) v.x *= -1;
        var vv = Region.Instance.GetChunkBlock(transform.position + v);

        for (int i = 0; i < markedBlocks.Count; i++)
        {
            MarkedBlock markedBlock = markedBlocks[i];
            // Only x is mirrored; y offsets are kept as they are.
            int x = vv.x + (inverted ? markedBlock.x * -1 : markedBlock.x);
            int y = vv.y + markedBlock.y;
            if (!Region.Instance.GetBlocked(vv.chunk, x, y))
                Region.Instance.RemoveBlock(vv.chunk, x, y, false, false, true);
        }
    }
}
