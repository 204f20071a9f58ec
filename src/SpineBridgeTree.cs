/*
 * Drives a tree's Spine skeleton from game state. Start loops a wind animation named by the tree's
 * growth stage at a slightly randomised speed, and subscribes to the tree's chop, burn and falling
 * events. In the Region scene it also listens for wind changes, which restart ChangeWind to play a
 * transition once any growth animation ends. Track 0 holds wind animations and track 1 the chop,
 * which overlays the sway. The handlers share currentWind to decide whether a strong-wind ending
 * is needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpineBridgeTree : MonoBehaviour
{
    public TreeItem tree;
    private Spine.Unity.SkeletonAnimation skeleton;

    private WindForce currentWind;
    private WindForce lastWind;

    [Header("Wind Animation Speed")]
    public float weakWind = 0.3f;
    public float normalWind = 1f;
    public float strongWind = 1f;

    private void Start()
    {
        skeleton = GetComponent<Spine.Unity.SkeletonAnimation>();

        // The map editor always shows weak wind, whatever wind the game manager reports.
        switch (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor ?
            WindForce.Weak :
            GameManager.Instance.Wind)
        {
            case WindForce.Weak:
                // TimeScale is drawn within 0.05 of the configured speed, so with weakWind 0.3 it
                // falls between 0.25 and 0.35 and neighbouring trees sway out of step; weak wind
                // reuses the normalwind animation, only slower.
                skeleton.state.SetAnimation(0, "normalwind" + tree.GrowthStage, true).TimeScale = Random.Range(weakWind - 0.05f, weakWind + 0.05f);
                break;
            case WindForce.Normal:
                skeleton.state.SetAnimation(0, "normalwind" + tree.GrowthStage, true).TimeScale = Random.Range(normalWind - 0.05f, normalWind + 0.05f);

                break;
            case WindForce.Strong:
                skeleton.state.SetAnimation(0, "strongwind" + tree.GrowthStage, true).TimeScale = Random.Range(strongWind - 0.05f, strongWind + 0.05f);
                break;
        }

        lastWind = currentWind = SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor ?
                                WindForce.Weak :
                                GameManager.Instance.Wind;

        tree.Chop += new System.EventHandler(ChopTree);
        tree.Burn += new System.EventHandler(OnBurn);
        tree.TreeFalling += new System.EventHandler(OnTreeFalling);

        // Wind is only followed at runtime in the Region scene, and OnDestroy removes the
        // subscription under the same scene check.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
            GameManager.Instance.WindChange += new System.EventHandler<WindEventArgs>(WindChanged);
        }
    }

    void OnDestroy()
    {
        // The GameManager.Instance truth test skips unsubscribing when the manager is null or
        // already destroyed.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && GameManager.Instance)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // subscription added in Start.
            GameManager.Instance.WindChange -= new System.EventHandler<WindEventArgs>(WindChanged);
        }
    }

    private void WindChanged(object sender, WindEventArgs args)
    {
        // Stage-0 trees ignore wind changes entirely, leaving currentWind and lastWind unchanged.
        if (tree.GrowthStage == 0)
        {
            return;
        }

        currentWind = args.CurrentWind;
        lastWind = args.LastWind;

        // Stopping any earlier coroutine keeps two pending transitions from queueing conflicting
        // animations.
        StopAllCoroutines();
        StartCoroutine(ChangeWind());
    }

    IEnumerator ChangeWind()
    {
        // Waits frame by frame while the growth animation for this stage is on track 0, so the
        // wind transition does not cut it off.
        while (skeleton.state.GetCurrent(0).Animation.Name == "growth" + tree.GrowthStage)
        {
            yield return null;
        }

        switch (currentWind)
        {
            case WindForce.Weak:
                // Leaving strong wind plays the one-shot ending first; AddAnimation then queues
                // the loop after it, or after whatever is current otherwise.
                if (lastWind == WindForce.Strong)
                {
                    skeleton.state.SetAnimation(0, "endstrongwind" + tree.GrowthStage, false).TimeScale = Random.Range(0.5f, 1.1f);
                }
                skeleton.state.AddAnimation(0, "normalwind" + tree.GrowthStage, true, 0).TimeScale = Random.Range(0.15f, 0.25f);

                break;
            case WindForce.Normal:

                if (lastWind == WindForce.Strong)
                {
                    skeleton.state.SetAnimation(0, "endstrongwind" + tree.GrowthStage, false).TimeScale = Random.Range(0.5f, 1.1f);
                }
                skeleton.state.AddAnimation(0, "normalwind" + tree.GrowthStage, true, 0).TimeScale = Random.Range(0.95f, 1.05f);
                break;
            case WindForce.Strong:
                // A burning tree skips the intro and goes straight to the idle strong-wind loop.
                if (!tree.Burning)
                {
                    skeleton.state.SetAnimation(0, "introstrongwind" + tree.GrowthStage, false).TimeScale = Random.Range(0.5f, 1.1f);
                    skeleton.state.AddAnimation(0, "strongwind" + tree.GrowthStage, true, 0).TimeScale = Random.Range(0.9f, 1.05f);
                }
                else
                {
                    skeleton.state.AddAnimation(0, "idlestrongwind" + tree.GrowthStage, true, 0).TimeScale = Random.Range(0.9f, 1.05f);
                }
                break;
        }
    }

    protected void ChopTree(object sender, System.EventArgs args)
    {
        if (tree.GrowthStage > 0)
        {
            // Chop plays on track 1 so it layers over the wind animation instead of replacing it.
            skeleton.state.SetAnimation(1, "chop", false);
        }
    }

    protected void OnBurn(object sender, System.EventArgs args)
    {
        // Catching fire in strong wind ends the sway at 1.5x speed and settles into the idle loop.
        if(currentWind == WindForce.Strong)
        {
            skeleton.state.SetAnimation(0, "endstrongwind" + tree.GrowthStage, false).TimeScale = 1.5f;
            skeleton.state.AddAnimation(0, "idlestrongwind" + tree.GrowthStage, true, 0).TimeScale =Random.Range(0.9f, 1.05f);
        }
    }

    protected void OnTreeFalling(object sender, System.EventArgs args)
    {
        if (currentWind == WindForce.Strong)
        {
            skeleton.state.SetAnimation(0, "endstrongwind" + tree.GrowthStage, false);
            skeleton.state.AddAnimation(0, "idlestrongwind" + tree.GrowthStage, true, 0).TimeScale = Random.Range(0.9f, 1.05f);
        }
    }
}
