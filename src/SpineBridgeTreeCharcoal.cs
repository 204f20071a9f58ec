/*
 * Shows a charcoal tree's Spine animation: a one-shot sprout at growth stage 0, otherwise a
 * looping charcoal animation named by stage, and a chop on track 1 when a grown tree is chopped.
 */
using UnityEngine;

public class SpineBridgeTreeCharcoal : MonoBehaviour
{
    public TreeItem tree;
    private Spine.Unity.SkeletonAnimation skeleton;

    private WindForce currentWind;
    private WindForce lastWind;

    private void Start()
    {
        skeleton = GetComponent<Spine.Unity.SkeletonAnimation>();

        if (tree.GrowthStage == 0)
        {
            skeleton.state.SetAnimation(0, "sprout", false);
        }
        else
        {
            skeleton.state.SetAnimation(0, "charcoal" + tree.GrowthStage, true);
        }
        tree.Chop += new System.EventHandler(ChopTree);
    }

    protected void ChopTree(object sender, System.EventArgs args)
    {
        if (tree.GrowthStage > 0)
        {
            skeleton.state.SetAnimation(1, "chop", false);
        }
    }
}
