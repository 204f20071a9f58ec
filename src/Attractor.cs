/*
 * Named object with a radius that adds itself to the GameManager's attractors list when it starts
 * in a Region scene and removes itself when destroyed.
 */
using UnityEngine;

public class Attractor : MonoBehaviour
{
    [SerializeField]
    protected string attractorName;
    public int radius;

    public string Name => attractorName;

    protected virtual void Start() {
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
            Register();
        }
    }

    public void Register() {
        GameManager.Instance.attractors.Add(this);
    }

    private void OnDestroy() {
        // The null check covers teardown, when the GameManager may already be gone before this
        // object.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && GameManager.Instance != null) {
            GameManager.Instance.attractors.Remove(this);
        }
    }
}
