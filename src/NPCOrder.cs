/*
 * Gives each NPC three sorting orders of its own, in Awake order, so its parts draw as one stack
 * with the hand between part0 and part1: the first NPC gets 3, 4, 5, the second 6, 7, 8.
 */
using UnityEngine;

public class NPCOrder : MonoBehaviour
{
    public static int lastOrder;

    public MeshRenderer part0;
    public MeshRenderer part1;
    public SpriteRenderer mainHandSprite;

    int thisOrder;

    public int ThisOrder
    {
        get
        {
            return thisOrder;
        }
    }

    void Awake()
    {
        lastOrder += 3;
        thisOrder = lastOrder;

        part0.sortingOrder = thisOrder;
        mainHandSprite.sortingOrder = thisOrder + 1;
        part1.sortingOrder = thisOrder + 2;
    }

}
