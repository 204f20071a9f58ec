/*
 * Resizes its own RectTransform's height to fit its active children. Recalculate waits one frame,
 * then adds up each active child's height plus the layout group's spacing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(VerticalLayoutGroup))]
public class SizeFitter : MonoBehaviour
{
    VerticalLayoutGroup layoutgroup;

    void Start()
    {
        layoutgroup = GetComponent<VerticalLayoutGroup>();
    }
    public void Recalculate()
    {
        StartCoroutine(DoRecalculate());
    }
    IEnumerator DoRecalculate()
    {
        // The measurement waits for the next frame, so sizes changed later in the calling frame
        // are included.
        yield return null;
        (transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetTotalSize());
    }
    float GetTotalSize()
    {
        float size = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform child = transform.GetChild(i).transform as RectTransform;
            if (child.gameObject.activeInHierarchy)
                size += child.sizeDelta.y + (layoutgroup ? layoutgroup.spacing : 0);
        }

        return size;
    }
}
