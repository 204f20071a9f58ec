/*
 * Sets a flower's sway animation from the wind: strong wind plays at 0.8 to 1.1 speed, normal wind
 * at 0.1 to 0.25, and anything else clears the track. The menu always uses weak wind, so flowers
 * there stay still. Only in the Region scene does the flower follow wind changes.
 */
using UnityEngine;
using Spine.Unity;

public class Flower : MonoBehaviour
{
	private SkeletonAnimation skeleton;

	private void Start ()
    {
        skeleton = GetComponent<SkeletonAnimation>();
        WindForce wind = SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu ? WindForce.Weak : GameManager.Instance.Wind;
        switch (wind) 
		{
			case WindForce.Normal:
                skeleton.state.SetAnimation(0, "animation", true).TimeScale = Random.Range(0.1f, 0.25f);
				break;
			case WindForce.Strong:
                skeleton.state.SetAnimation(0, "animation", true).TimeScale = Random.Range(0.8f, 1.1f);
				break;
			default:
                skeleton.state.ClearTrack(0);
				break;
		}
		if(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
			GameManager.Instance.WindChange += new System.EventHandler<WindEventArgs>(OnWindChange);
	}

    void OnDestroy()
    {
		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && GameManager.Instance)
			GameManager.Instance.WindChange -= new System.EventHandler<WindEventArgs>(OnWindChange);
	}

	void OnWindChange(object sender, WindEventArgs args)
	{
        WindForce nextWind = args.CurrentWind;
		if (nextWind == WindForce.Strong)
			skeleton.state.SetAnimation(0, "animation", true).TimeScale = Random.Range(0.8f, 1.1f);
		else if (nextWind == WindForce.Normal)
			skeleton.state.SetAnimation(0, "animation", true).TimeScale = Random.Range(0.1f, 0.25f);
		else
			skeleton.state.ClearTrack(0);
	}
}
