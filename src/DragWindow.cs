/*
 * Moves a window by pointer drags, flags MenuManager as dragging from begin to end, and stores the
 * final position in PlayerPrefs when the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragWindow : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {

    public Window window;

    #region IDragHandler implementation
    public void OnDrag (PointerEventData eventData)
    {
        // Adds the pointer movement since the last event, so the window keeps its offset from the
        // pointer instead of snapping to it.
        window.transform.position += new Vector3(eventData.delta.x, eventData.delta.y);
    }
    #endregion

    #region IBeginDragHandler implementation
    public void OnBeginDrag (PointerEventData eventData)
    {
        MenuManager.Instance.Dragging = true;
    }
    #endregion

    #region IEndDragHandler implementation
    public void OnEndDrag (PointerEventData eventData)
    {
        MenuManager.Instance.Dragging = false;
        PlayerPrefs.SetFloat(window.windowName+"PositionX", window.transform.position.x);
        PlayerPrefs.SetFloat(window.windowName+"PositionY", window.transform.position.y);
    }
    #endregion

}
