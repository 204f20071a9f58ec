/*
 * While dragged, recomputes its panel's size from the current pick list height; ending the drag
 * does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor {
public class ResizePanel : MonoBehaviour, IDragHandler, IEndDragHandler
{
	public Panel panel;

	public void OnDrag(PointerEventData eventData){
		panel.SetSize();
	}

	public void OnEndDrag(PointerEventData eventData){
		
	}
}

}
