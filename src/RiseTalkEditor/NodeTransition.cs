/*
 * Draws one connection between two dialogue nodes as a curved UI mesh line, with a dot at the
 * start, an arrow at the end and a delete button at the curve's midpoint. Assigning From or To
 * subscribes UpdateTransition to that node's Changed event, so the curve is recomputed whenever
 * either endpoint changes, and OnDestroy drops those subscriptions. While To is null, the end
 * follows DialogueManager's mouse rectangle, and the delete button cannot be shown.
 * UpdateTransition picks the side of each rectangle to attach to, how strongly the curve bends,
 * the arrow's rotation and the line's color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RiseTalkEditor
{
    public class NodeTransition : MonoBehaviour
    {
        Color color;
        Node from, to;
        public UIMeshLine meshLine;
        public Image dot, arrow;
        public Button deleteButton;

        /// <summary>
        /// Set for transitions leaving a choice. When it is non-null, the start point sits on the
        /// right edge at the height fraction that Choice.GetHeight returns.
        /// </summary>
        Choice choice;
        /// <summary>
        /// Failure transitions are drawn in a fixed red instead of the source node's color.
        /// </summary>
        bool isFailure;

        /// <summary>
        /// Detaches from the previous source's Changed event before attaching to the new one, so a
        /// reassigned transition is no longer redrawn by its old node. The curve is then redrawn at
        /// once.
        /// </summary>
        public Node From { get => from; set {
                if(from != null) from.Changed -= UpdateTransition;
                from = value; 
                from.Changed += UpdateTransition;
                UpdateTransition();
            }
        }
        public Node To { get => to; set {
                if (to != null) to.Changed -= UpdateTransition;
                to = value;
                to.Changed += UpdateTransition;
                UpdateTransition();
            }
        }
        /// <summary>
        /// Applies the color to the line, the dot and the arrow together so all three always match.
        /// </summary>
        public Color Color {
            get => color; set {
                color = value;

                meshLine.color = color;
                dot.color = color;
                arrow.color = color;
            }
        }
        public Choice Choice { get => choice; set => choice = value; }
        public bool IsFailure { get => isFailure; set => isFailure = value; }

        public void ActivateDeleteButton()
        {
            // No delete button while the transition is still being dragged and has no target.
            if(To != null)
                deleteButton.gameObject.SetActive(true);
        }
        public void DeactivateDeleteButton() {
            deleteButton.gameObject.SetActive(false);
        }
        public void Delete() {
            // Removes itself from the source node's list so it is no longer saved or exported.
            // Unsubscribing from the node events happens in OnDestroy.
            From.transitions.Remove(this);
            DialogueManager.Instance.SetAsUnsaved();
            Destroy(gameObject);
        }

        public void UpdateTransition()
        {
            Rect fromRect = From.Rect;
            Rect toRect; 
            if(To != null)
                toRect = To.Rect;
            else
                toRect = DialogueManager.Instance.MouseRect;

            // Anchors are fractions of a rectangle, mapped to the point (rect.x + width*x, rect.y
            // - height*y). So (1,0.5) is the middle of the right edge and (0,0.5) is the middle of
            // the left edge.
            Vector2 fromAnchor = new Vector2(1,0.5f);
            Vector2 toAnchor = new Vector2(0, 0.5f);

            // Default distance of the Bezier control points from each end. The branches below
            // shrink it when the two rectangles are close.
            float curveLevel = 100;

            //Store y's for readability
            float fromYAnchorMiddle = fromRect.y - fromRect.height * 0.5f;
            float toYAnchorMiddle = toRect.y - toRect.height * 0.5f;

            float fromYTop = fromRect.y - fromRect.height;
            float toYTop = toRect.y - toRect.height;

            if (Choice != null) {
                fromAnchor = new Vector2(1, Choice.GetHeight());

                // Worked example: with xMax 300 and xMin 400 the gap is 100. A vertical offset of
                // 40 between the start and the target's middle makes 140, which is under the cap
                // of 200, so curveLevel becomes 70. If the target starts left of the source (gap
                // <= 0), the default of 100 stays.
                float xDiff = toRect.xMin - fromRect.xMax;
                if (xDiff < 200 && xDiff > 0) {
                    xDiff += Mathf.Abs((fromRect.y - fromRect.height * fromAnchor.y) - toYAnchorMiddle);
                    xDiff = Mathf.Min(xDiff, 200);
                    curveLevel = xDiff * 0.5f;
                }
            }
            else if (fromRect.xMax > toRect.xMin) {
                //If end is above start
                if (toYAnchorMiddle > fromYAnchorMiddle) {
                    // Starts from the rect.y edge (anchor y 0), just right of center at 0.54 of
                    // the width.
                    fromAnchor.x = 0.54f;
                    fromAnchor.y = 0;

                    // Gap between the target's y - height edge and the source's y edge. It scales
                    // the curve only when it is under 200.
                    float yDiff = toYTop - fromRect.y;
                    //Left side to left side
                    if (toRect.xMin < fromRect.x + fromRect.width * 0.65f) {
                        // The target starts left of 65% of the source's width, so the line lands
                        // on the target's y - height edge at the same 0.54 offset and forms a
                        // vertical S.
                        toAnchor.x = 0.54f;
                        toAnchor.y = 1;
                        if (yDiff < 200) {
                            yDiff += Mathf.Abs((fromRect.x + fromRect.width * 0.5f) - (toRect.x + toRect.width * 0.5f)) * 0.5f;
                            yDiff = Mathf.Min(yDiff, 200);
                            curveLevel = yDiff * 0.5f;
                        }
                    }
                    else if (yDiff < 200) {
                        //Left to right
                        curveLevel = yDiff * 0.5f;
                        // At least 50, so a tiny or negative gap still gives a visible bend.
                        curveLevel = Mathf.Max(curveLevel, 50);
                    }
                }
                else {
                    // Mirror case: leaves from the y - height edge at 0.46 of the width. Because
                    // this differs from the 0.54 above, lines running each way between one pair of
                    // nodes do not overlap.
                    fromAnchor.x = 0.46f;
                    fromAnchor.y = 1;

                    float yDiff = fromYTop - toRect.y;

                    //Left going to left side
                    if (toRect.xMin < fromRect.x + fromRect.width * 0.65f) {
                        toAnchor.x = 0.46f;
                        toAnchor.y = 0;

                        if (yDiff < 200) {
                            yDiff += Mathf.Abs((fromRect.x + fromRect.width * 0.5f) - (toRect.x + toRect.width * 0.5f)) * 0.5f;
                            yDiff = Mathf.Min(yDiff, 200);
                            curveLevel = yDiff * 0.5f;
                        }
                    }
                    else if (yDiff < 200) {
                        curveLevel = yDiff * 0.5f;
                        curveLevel = Mathf.Max(curveLevel, 50);
                    }
                }
            }
            else {
                // The target lies fully right of the source, so the line runs from the right edge
                // to the left edge. The curve grows with the horizontal gap plus the vertical
                // offset, is capped at 200 and is then halved.
                float xDiff = toRect.xMin - fromRect.xMax;
                if (xDiff < 200) {
                    xDiff += Mathf.Abs(fromYAnchorMiddle - toYAnchorMiddle);
                    xDiff = Mathf.Min(xDiff, 200);
                    curveLevel = xDiff * 0.5f;
                }
            }

            // newFrom reduces the anchor to one side. It gives a start control-point offset of
            // (+c,0) for the right side, (0,+c) for the rect.y edge and (0,-c) for the y - height
            // edge.
            Vector2 newFrom;
            if (fromAnchor.x == 1)
            {
                newFrom = new Vector2(1,0.5f);
            }
            else if (fromAnchor.y == 0)
            {
                newFrom = new Vector2(0.5f,0);
            }
            else if (fromAnchor.y == 1)
            {
                newFrom = new Vector2(0.5f, 1);
            }
            else
            {
                newFrom = new Vector2(0, 0.5f);
            }

            Vector2 startPos = (Vector2)new Vector3 (fromRect.x + fromRect.width * fromAnchor.x,  fromRect.y - fromRect.height * fromAnchor.y);
            Vector2 endPos = (Vector2)new Vector3 (toRect.x + toRect.width * toAnchor.x,  toRect.y - toRect.height * toAnchor.y);

            // Example: with curveLevel 70 and a right-side start at (300,-50), the control point
            // is (370,-50). The end uses toAnchor directly, so a left-edge end at (400,-90) gets
            // (330,-90).
            Vector2 startNextCurvePoint = startPos + new Vector2(-curveLevel + curveLevel * 2 * newFrom.x, curveLevel - curveLevel * 2 * newFrom.y);
            Vector2 endNextCurvePoint = endPos + new Vector2(-curveLevel + curveLevel * 2 * toAnchor.x, curveLevel - curveLevel * 2 * toAnchor.y);

            // Point 0 is the start and point 1 the end. Each is read, edited and written back, so
            // its other fields keep their values.
            LinePoint newPoint = meshLine.GetPointInfo(0);
            newPoint.point = startPos;
            newPoint.nextCurvePoint = startNextCurvePoint;

            meshLine.SetPointInfo(0, newPoint);

            newPoint = meshLine.GetPointInfo(1);
            newPoint.point = endPos;
            newPoint.prvCurvePoint = endNextCurvePoint;
            meshLine.SetPointInfo(1, newPoint);

            dot.rectTransform.anchoredPosition = startPos;
            arrow.rectTransform.anchoredPosition = endPos;

            // Rotation follows the side the line enters: 90 for the left edge, 0 for the rect.y
            // edge and 180 for the y - height edge.
            if (toAnchor.x == 0)
                arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
            else if (toAnchor.y == 0)
                arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 0);
            else if (toAnchor.y == 1)
                arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 180);
            else if (toAnchor.x == 1)
                arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 270);

            // Recolored on every update, so a change to IsFailure or to the source's color appears
            // at the next redraw.
            if (IsFailure) Color = new Color32(253, 76, 76, 255);
            else Color = From.TransitionColor();

            (deleteButton.transform as RectTransform).anchoredPosition =
                CalculateBezierPoint(.5f, startPos, startNextCurvePoint, endNextCurvePoint, endPos);
        }

        /// <summary>
        /// Unsubscribes from both nodes so a node that outlives this transition does not call back
        /// into it.
        /// </summary>
        private void OnDestroy()
        {
            if(from != null)
                from.Changed -= UpdateTransition;
            if (to != null)
                to.Changed -= UpdateTransition;
        }

        /// <summary>
        /// Cubic Bezier: (1-t)^3 p0 + 3(1-t)^2 t p1 + 3(1-t) t^2 p2 + t^3 p3. At t = 0.5 this
        /// equals (p0 + 3p1 + 3p2 + p3)/8, which is where the delete button is placed.
        /// </summary>
        public Vector2 CalculateBezierPoint(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector2 p = uuu * p0;
            p += 3 * uu * t * p1;
            p += 3 * u * tt * p2;
            p += ttt * p3;

            return p;
        }
    }
}
