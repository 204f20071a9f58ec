using UnityEngine;

public class SceneSFX : MonoBehaviour
{
    public SFX prefab;

	/// <summary>
	/// In the Region scene, spawns the prefab at this transform and plays it after 0.2–2 seconds.
	/// </summary>
	void Start ()
    {
        if(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            AudioManager.Instance.Spawn(prefab, transform, true).PlayDelayed(Random.Range(0.2f, 2f));
    }
}
