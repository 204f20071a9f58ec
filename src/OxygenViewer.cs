/*
 * Shows the player's oxygen as a row of bubble animators, each standing for bubbleSeconds of
 * oxygen. Start sizes the row to the maximum oxygen and subscribes to OxygenChanged. OnChange
 * finds the last partly filled bubble and plays Show, Hide or pulse animations as that index
 * moves. The viewer appears when oxygen first drops from full and hides itself 2 seconds after
 * oxygen is full again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OxygenViewer : MonoBehaviour {
 
 	public Animator viewerAnim;
    public Animator[] bubbles;
    public float bubbleSeconds = 2;
    
    float previousTotal;
    float lastCurrent;
    int lastBubble;
    int bubbleAmount;

	void Start () {
        UpdateTotalBubbles(GameManager.Instance.player.Entity.EntityInfo.MaxOxygen);
        lastCurrent = previousTotal;
        GameManager.Instance.player.Entity.EntityInfo.OxygenChanged += OnChange;
	}
	
	void OnChange(float current, float total)
    {
        if (!Mathf.Approximately(total, previousTotal))
        {
            UpdateTotalBubbles(total);
        }

        // Index of the last partly filled bubble. With bubbleSeconds 2: current 5 gives
        // ceil(2.5)-1 = 2, current 4 gives 1, and current 0 gives -1.
        int bubblesCount = Mathf.CeilToInt(current / bubbleSeconds) - 1;

        // The previous value was full, so this is the first drop. Stopping the coroutines cancels
        // any pending deactivation.
        if (Mathf.Approximately(lastCurrent, total))  // Breath Out Full
        {
        	StopAllCoroutines();
        	gameObject.SetActive(true);
        	viewerAnim.Play("Show");
            bubbles[bubblesCount].Play("Start Pulse");
        }
        else if (Mathf.Approximately(current, total))
        {
        	// Oxygen is back to full; the object is deactivated 2 seconds later unless a new drop
        	// stops the coroutine first.
        	viewerAnim.Play("Hide");
        	StartCoroutine(DisableDelay(2f));
        }
        else if (bubblesCount < lastBubble)
        {
            bubbles[lastBubble].Play("Hide");
            if (bubblesCount >= 0)
                bubbles[bubblesCount].Play("Start Pulse");
        }
        else if (bubblesCount > lastBubble)
        {
        	if (lastBubble >= 0)
            	bubbles[lastBubble].Play("Stop Pulse");
            bubbles[bubblesCount].Play("Show");
        }

        lastBubble = bubblesCount;
        lastCurrent = current;
    }

    IEnumerator DisableDelay(float delay){
    	yield return new WaitForSeconds(delay);
    	gameObject.SetActive(false);
    }

    void UpdateTotalBubbles(float total)
    {
        previousTotal = total;
        // For example, total 7 with bubbleSeconds 2 gives ceil(3.5) = 4 active bubbles, and the
        // rest are deactivated.
        bubbleAmount = Mathf.CeilToInt(total / bubbleSeconds);

        for (int i = 0; i < bubbles.Length; i++)
        {
            if (i < bubbleAmount)
            {
                bubbles[i].gameObject.SetActive(true);
            }
            else
            {
                bubbles[i].gameObject.SetActive(false);
            }
        }
    }
}
