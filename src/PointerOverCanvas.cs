/*
 * Each frame, sets the static over flag to whether the mouse is over the assigned canvas. It
 * raycasts through the current EventSystem and checks which object owns each hit's raycaster.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class PointerOverCanvas : MonoBehaviour
{
    public Canvas   canvas;

    public static bool  over;


    void Update()
    {
        over = IsPointerOverUICanvas();
    }


    public bool IsPointerOverUICanvas()
    {
        foreach(RaycastResult r in RaycastMouse())
        {
            // A hit counts when its raycaster sits on the canvas itself or on a direct child of
            // it; deeper nesting does not match.
            if(r.module.gameObject == canvas.gameObject || (r.module.transform.parent != null && r.module.transform.parent.gameObject == canvas.gameObject))
                return true;
        }        

        return false;
    }

    
    public List<RaycastResult> RaycastMouse()
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current) { pointerId = -1 };
		pointer.position = Input.mousePosition;

		List<RaycastResult> hits = new List<RaycastResult>();
		EventSystem.current.RaycastAll(pointer, hits);

        return hits;
    }

}
