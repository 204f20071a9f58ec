/*
 * Pans the editor camera by dragging with the middle mouse button, unless the drag starts over the
 * UI canvas. The viewport distance the mouse moves is scaled by the camera's orthographic size.
 * When the cursor reaches a screen edge, the drag is re-anchored so panning can continue. Position
 * clamping is applied every frame when enabled. GoTo glides to a target through a coroutine, and
 * starting a new drag cancels that glide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor
{
    public class EditorCamera : MonoBehaviour
    {
        public Vector2 offset;
        public float speed = 1;
        public bool clampPosition;
        public Vector2 minClampedPos;
        public Vector2 maxClampedPos;

        private Vector3 mouseOrigin;
        private Vector3 lastPosition;
        private Vector3 destiny;
        private bool dragging;
        /// <summary>
        /// Set when the cursor reaches a screen edge; on the next dragging frame the drag start
        /// point is re-based to the current mouse and camera position.
        /// </summary>
        private bool reseted;

        public Canvas uiCanvas;

        void Update()
        {
            if (Input.GetMouseButtonDown(2) && !IsPointerOverUICanvas())
            {
                // Records the drag start and stops any GoTo glide so it does not compete with the
                // drag.
                mouseOrigin = Utils.CamMain.ScreenToViewportPoint(Input.mousePosition);
                lastPosition = transform.position;
                StopAllCoroutines();
                dragging = true;
                Cursor.visible = false;
            }
            if (dragging)
            {
                if (reseted)
                {
                    reseted = false;
                    mouseOrigin = Utils.CamMain.ScreenToViewportPoint(Input.mousePosition);
                    lastPosition = transform.position;
                }
                Vector3 pos = Utils.CamMain.ScreenToViewportPoint(Input.mousePosition) - mouseOrigin;
                // The view moves opposite to the mouse so the map follows the cursor. Horizontal
                // scale is 11 + (size - 3) * 3.5 and vertical scale is 5 + (size - 3) * 2.
                // Example: size 5 gives 18 and 9, so dragging half the viewport width moves the
                // camera 9 units in x.
                transform.position = lastPosition - new Vector3(pos.x * (11f + (Utils.CamMain.orthographicSize - 3f) * 3.5f), pos.y * (5f + (Utils.CamMain.orthographicSize - 3f) * 2f));
                // Within 3 pixels of an edge, locking and then unlocking the cursor recentres it.
                // The reseted flag re-bases the drag next frame so the jump does not move the
                // camera.
                if (Input.mousePosition.x < 3 || Input.mousePosition.x > Screen.width - 3 || Input.mousePosition.y < 3 || Input.mousePosition.y > Screen.height - 3)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = false;
                    reseted = true;
                }
            }
            // Releasing the middle button ends the drag and shows the cursor again.
            if (!Input.GetMouseButton(2))
            {
                dragging = false;
                Cursor.visible = true;
            }

            // Applied every frame, so both dragging and GoTo movement stay inside the bounds.
            if (clampPosition)
            {
                transform.position = new Vector3(Mathf.Clamp(transform.position.x, minClampedPos.x, maxClampedPos.x),
                                                 Mathf.Clamp(transform.position.y, minClampedPos.y, maxClampedPos.y),
                                                 transform.position.z);
            }
        }

        public void GoTo(Vector3 destiny)
        {
            // Keeps the camera's own depth so only x and y change.
            destiny.z = transform.position.z;
            this.destiny = destiny;
            StopAllCoroutines();
            StartCoroutine(DoGoTo());
        }

        /// <summary>
        /// Each frame moves the fraction deltaTime * speed of the remaining distance, so the glide
        /// slows as it approaches. It stops once within 1 unit of the target rather than reaching
        /// it exactly. Example: speed 1 at 60 frames per second covers about 1.7% of the remaining
        /// distance per frame.
        /// </summary>
        IEnumerator DoGoTo()
        {
            while (Vector3.Distance(transform.position, destiny) > 1f)
            {
                transform.position = Vector3.Lerp(transform.position, destiny, Time.deltaTime * speed);
                yield return null;
            }
        }

        /// <summary>
        /// True when any UI raycast hit under the mouse comes from a raycaster on the uiCanvas
        /// object.
        /// </summary>
        public bool IsPointerOverUICanvas()
        {
            var raycastResults = RaycastMouse();
            foreach (var result in raycastResults)
            {
                if (result.module.gameObject == uiCanvas.gameObject)
                {
                    return true;
                }
            }
            return false;
        }

        public List<UnityEngine.EventSystems.RaycastResult> RaycastMouse()
        {
            var uiRaycaster = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerId = -1 };
            uiRaycaster.position = Input.mousePosition;

            var rayCastResults = new List<UnityEngine.EventSystems.RaycastResult>();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(uiRaycaster, rayCastResults);

            return rayCastResults;
        }
    }
}
