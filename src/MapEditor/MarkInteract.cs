/*
 * Lets a marker be clicked to show it in the inspector, or dragged with the left button to move it
 * on a half-unit grid. Ending a drag marks the map unsaved.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor {
public class MarkInteract : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler{

    public MonoBehaviour mark;

    private bool dragging;

    public void SetPlace(){
        Vector2 worldCoordinates = BlockRaycast.GetWorldCoordinates();
        // Floor(x / 0.5) * 0.5 snaps down to the grid, e.g. x = 1.3 gives 2 * 0.5 = 1.0 and -0.2
        // gives -0.5; z is fixed at -4.
        transform.position = new Vector3(Mathf.Floor(worldCoordinates.x / 0.5f) * 0.5f, Mathf.Floor(worldCoordinates.y/ 0.5f) * 0.5f, -4);
    }

    public void OnPointerClick(PointerEventData eventData){
        if(!dragging){
            Inspector.Instance.CurrentObject = mark;
        }
    }

    public void OnDrag(PointerEventData eventData){
        if(dragging){
            SetPlace();
        }       
    }

	public void OnBeginDrag(PointerEventData eventData){
        if(eventData.button == PointerEventData.InputButton.Left){
            dragging = true;
        }
    }

	public void OnEndDrag(PointerEventData eventData){
        // Runs for a drag with any button, so even a drag that never moved the mark leaves the map
        // unsaved.
        Region.Instance.map.Saved = false;
        dragging = false;
    }
}

}
