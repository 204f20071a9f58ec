/*
 * Holds a Spine skeleton renderer, a bone picked by name from it, and an active flag.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class LookAtBone : MonoBehaviour
{
	public SkeletonRenderer skeletonRenderer;

	[SpineBone("", "skeletonRenderer", true)]
	public string boneName;

	public Bone bone;

	public bool active;
}
