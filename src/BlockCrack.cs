/*
 * Draws a crack over a front or back block of a chunk, with one of four sprites chosen by the
 * damage fraction. After 3 seconds without an UpdateCrack call, ManageDamage repairs the block's
 * damage every 0.1 s. When the damage reaches zero, it removes the crack's entry from chunk.cracks
 * and hands this object to GameManager.BlockCrackPool.
 */
using System.Collections;
using UnityEngine;

public class BlockCrack : MonoBehaviour
{
    public Sprite[] sprites;
    private SpriteRenderer spriteRenderer;

    private Chunk chunk;
    private int x;
    private int y;
    private bool isBack;

    private float currentTime;

    public void SetCrack(Chunk chunk, int x, int y, float percentage, bool isBack)
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        this.chunk = chunk;
        this.x = x;
        this.y = y;
        this.isBack = isBack;
        currentTime = 0;
        if (!spriteRenderer.enabled)
        {
            spriteRenderer.enabled = true;
        }
        // Block cells are 0.5 world units apart. Back cracks sit 0.5 behind the chunk's z, and
        // front cracks sit 5 in front of it.
        transform.position = new Vector3(chunk.transform.position.x + x * 0.5f, chunk.transform.position.y + y * 0.5f, isBack ? chunk.transform.position.z + 0.5f : chunk.transform.position.z - 5);
        spriteRenderer.sortingLayerName = isBack ? "TerrainBackground" : "Ore";
        UpdateCrack(percentage);
        StartCoroutine(ManageDamage());
    }

    public void UpdateCrack(float percentage)
    {
        // Resetting the timer pushes repair back another 3 seconds whenever the block is hit
        // again.
        currentTime = 0;
        // Stages cut at 0.25, 0.5 and 0.75, so sprites needs at least four entries. Example: 0.3
        // selects sprites[1].
        if (percentage < 0.25f)
        {
            spriteRenderer.sprite = sprites[0];
        }
        else if (percentage < 0.5f)
        {
            spriteRenderer.sprite = sprites[1];
        }
        else if (percentage < 0.75f)
        {
            spriteRenderer.sprite = sprites[2];
        }
        else
        {
            spriteRenderer.sprite = sprites[3];
        }
    }

    public void HideCrack()
    {
        StopAllCoroutines();
        spriteRenderer.enabled = false;
    }

    IEnumerator ManageDamage()
    {
        while (true)
        {
            currentTime += Time.deltaTime;
            // currentTime is not reset inside this loop, so once 3 s pass, repair repeats every
            // 0.1 s until the damage is zero or UpdateCrack is called.
            if (currentTime >= 3f)
            {
                float percentage;
                if (isBack)
                {
                    var res = ItemDatabase.Instance.GetItem<Block>(chunk.GetBackBlock(x, y)).resistance;
                    // Each step removes ceil(5% of resistance), clamped at zero. Example:
                    // resistance 40 removes 2, so damage 7 becomes 5 and damage 1 becomes 0.
                    int val = chunk.backBlockDamage[x, y] - Mathf.CeilToInt(res * 0.05F);
                    if (val < 0)
                        val = 0;
                    chunk.backBlockDamage[x, y] = (byte)val;
                    if (chunk.backBlockDamage[x, y] == 0)
                    {
                        // Back-layer keys are offset by 50000 so they don't collide with front
                        // keys in the same collection.
                        chunk.cracks.Remove(Utils.ConvertToKey(x, y) + 50000);
                        GameManager.Instance.BlockCrackPool = this;
                        break;
                    }
                    // The fraction is remaining damage over resistance, the same scale used by
                    // UpdateCrack.
                    percentage = (float)chunk.backBlockDamage[x, y] / res;
                }
                else
                {
                    var res = ItemDatabase.Instance.GetItem<Block>(chunk.GetBlock(x, y)).resistance;
                    int val = chunk.blockDamage[x, y] - Mathf.CeilToInt(res * 0.05F);
                    if (val < 0)
                        val = 0;
                    chunk.blockDamage[x, y] = (byte)val;
                    if (chunk.blockDamage[x, y] == 0)
                    {
                        chunk.cracks.Remove(Utils.ConvertToKey(x, y));
                        GameManager.Instance.BlockCrackPool = this;
                        break;
                    }
                    percentage = (float)chunk.blockDamage[x, y] / res;
                }

                if (percentage < 0.25f)
                {
                    spriteRenderer.sprite = sprites[0];
                }
                else if (percentage < 0.5f)
                {
                    spriteRenderer.sprite = sprites[1];
                }
                else if (percentage < 0.75f)
                {
                    spriteRenderer.sprite = sprites[2];
                }
                else
                {
                    spriteRenderer.sprite = sprites[3];
                }
                yield return new WaitForSeconds(0.1f);
            }
            else yield return null;
        }
    }
}
