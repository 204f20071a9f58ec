/*
 * Forces each listed Spine asset to load its skeleton data when the scene starts.
 */
using UnityEngine;

public class AssetPreloader : MonoBehaviour
{
    public Spine.Unity.SkeletonDataAsset[] assets;

    private void Start() {
        for (int i = 0; i < assets.Length; i++)
            assets[i].GetSkeletonData(true);
    }
}
