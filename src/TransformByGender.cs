/*
 * On Start, poses this object by the gender of the nearest parent SpineCharacter: Male uses the
 * male position and rotation, any other gender the female ones. Without a SpineCharacter the
 * transform is left as it is.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class TransformByGender : MonoBehaviour
{
	public Vector3 malePosition;
	public Vector3 maleRotation;

	[Space]
	public Vector3 femalePosition;
	public Vector3 femaleRotation;

	void Start()
	{
		SpineCharacter spineCharacter = GetComponentInParent<SpineCharacter>();
		if (spineCharacter != null)
		{
			if (spineCharacter.gender == Gender.Male)
			{
				transform.localPosition = malePosition;
				transform.localEulerAngles = maleRotation;
			}
			else
			{
				transform.localPosition = femalePosition;
				transform.localEulerAngles = femaleRotation;
			}
		}
	}
}
