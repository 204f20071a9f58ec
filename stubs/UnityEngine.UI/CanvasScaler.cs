// Stand-in for UnityEngine.UI.CanvasScaler in its default mode (constant pixel size, scale factor 1): the canvas keeps
// screen-pixel units, which is what Canvas already does, so there is nothing more for it to do.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : MonoBehaviour { }
}
