/*
 * Each frame, sets the shared material's _WaterNoiseTex offset to this object's world x and y.
 */
using UnityEngine;

public class OffsetWithWorldPos : MonoBehaviour {
    Renderer rend;

    void Start () {
        rend = GetComponent<Renderer>();
    }

    void Update () {
        rend.sharedMaterial.SetTextureOffset("_WaterNoiseTex", transform.position);
    }
}
