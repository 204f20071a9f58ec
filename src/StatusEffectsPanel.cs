/*
 * Lays out the player's status-effect icons in a grid that reflows with the panel width. After one
 * frame, Start adds a viewer for each effect already active and subscribes to effect additions and
 * removals. An added icon plays its show animation. A removed icon plays hide and returns to the
 * pool after 0.3 s. Every frame, Update recomputes the column count and eases each icon toward the
 * cell given by its sibling index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StatusEffectsPanel : MonoBehaviour
{
    public float transitionSpeed;
    public float cellSize;
    public float spacing;
    int maxColumn;

    public StatusEffectViewer prefab;

    List<StatusEffectViewer> effects = new List<StatusEffectViewer>();
    Queue<StatusEffectViewer> pool = new Queue<StatusEffectViewer>();

    Rect rect;

    IEnumerator Start()
    {
        yield return null;
        List<StatusActive> statusActives = GameManager.Instance.player.entityInfo.statusEffects;
        for (int i = 0; i < statusActives.Count; i++)
        {
            StatusEffectViewer viewer = Pool;
            viewer.ID = statusActives[i].id;
            effects.Add(viewer);
            // Effects that were already active skip the show animation and start in their normal
            // state.
            viewer.PlayNormal();
        }

        GameManager.Instance.player.entityInfo.StatusEffectAdded += AddEffect;
        GameManager.Instance.player.entityInfo.StatusEffectRemoved += RemoveEffect;
    }
    public void AddEffect(StatusEffectID id)
    {
        StatusEffectViewer viewer = Pool;
        viewer.ID = id;
        effects.Add(viewer);
        viewer.Show();
    }
    public void RemoveEffect(StatusEffectID id)
    {
        for (int i = 0; i < effects.Count; i++)
        {
            if (effects[i].ID == id)
            {
                effects[i].Hide();
                Pool = effects[i];
                // The viewer leaves the list at once, so Update stops moving it. It stays a child
                // until the delayed pooling, so the other icons keep their sibling indexes and
                // cells while it hides.
                effects.RemoveAt(i);
                break;
            }
        }
    }

    void Update()
    {
        rect = (transform as RectTransform).rect;  
        // This is the number of columns that fit, with a minimum of 1. Width 150, cellSize 32 and
        // spacing 4 give floor(154 / 36) = 4.
        maxColumn = Mathf.Max(1, Mathf.FloorToInt((rect.width + spacing) / (cellSize + spacing)));
        for (int i = 0; i < effects.Count; i++)
        {
            Vector3 pos = effects[i].transform.localPosition;
            // Lerping by deltaTime × transitionSpeed closes a share of the remaining gap each
            // frame, so icons glide to a new cell instead of jumping.
            pos.x = Mathf.Lerp(pos.x, CalculateX(effects[i].transform.GetSiblingIndex()), Time.deltaTime * transitionSpeed);
            pos.y = Mathf.Lerp(pos.y, CalculateY(effects[i].transform.GetSiblingIndex()), Time.deltaTime * transitionSpeed);
            effects[i].transform.localPosition = pos;
        }
    }
    float CalculateX(int i)
    {
        // The column is i modulo maxColumn, using integer division. With 4 columns, cellSize 32
        // and spacing 4, index 5 is column 1 at x = 36, and CalculateY puts it on row 1 at y =
        // -36.
        i -= Mathf.FloorToInt(i / maxColumn) * maxColumn;
        return (cellSize + spacing) * i;
    }
    float CalculateY(int i)
    {
        return -(Mathf.Floor(i / maxColumn) * (cellSize + spacing));
    }
    StatusEffectViewer Pool
    {
        set
        {
            StartCoroutine(DelayToPool(value));
        }

        get
        {
            if (pool.Count == 0)
            {
                StatusEffectViewer viewer = Instantiate(prefab, transform);
                // A new icon is placed last and starts exactly on its target cell, so it doesn't
                // slide in from the origin.
                viewer.transform.SetAsLastSibling();
                int i = viewer.transform.GetSiblingIndex();
                viewer.transform.localPosition = new Vector3()
                {
                    x = CalculateX(i),
                    y = CalculateY(i)
                };

                return viewer;
            }

            StatusEffectViewer effectViewer = pool.Dequeue();
            effectViewer.transform.SetParent(transform);
            effectViewer.transform.SetAsLastSibling();
            int ind = effectViewer.transform.GetSiblingIndex();
            effectViewer.transform.localPosition = new Vector3()
            {
                x = CalculateX(ind),
                y = CalculateY(ind)
            };
            effectViewer.gameObject.SetActive(true);
            return effectViewer;
        }        
    }
    /// <summary>
    /// The delay lets the hide animation play before the viewer is deactivated and detached from
    /// the panel.
    /// </summary>
    IEnumerator DelayToPool(StatusEffectViewer viewer)
    {
        yield return new WaitForSeconds(.3f);

        viewer.gameObject.SetActive(false);
        viewer.transform.SetParent(null);
        pool.Enqueue(viewer);
    }
}
