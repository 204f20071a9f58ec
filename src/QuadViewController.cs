/*
 * Keeps this camera's orthographic size equal to that of Utils.CamMain and rescales quadView
 * whenever the size changes.
 */
using UnityEngine;

public class QuadViewController : MonoBehaviour
{
    public Transform        quadView;
    public RenderTexture    cameraTexture;

    Camera myCamera;


    void Start()
    {
        myCamera = GetComponent<Camera>();
    }


    void Update()
    {
        if(Utils.CamMain.orthographicSize != myCamera.orthographicSize)
        {
            myCamera.orthographicSize = Utils.CamMain.orthographicSize;
            // Orthographic size is half the view height, so the quad spans the full view height
            // and is twice as wide; size 5 gives 20 by 10.
            quadView.localScale = new Vector3(myCamera.orthographicSize * 4, myCamera.orthographicSize * 2, 1);
        }
    }
}
