// Stand-in for the Spine Unity runtime (namespace Spine.Unity): skeleton components, the skeleton data asset and the inspector attributes.
// Components hold their skeleton and animation state; SkeletonAnimation advances its state each frame.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

	public interface ISkeletonAnimation
	{
		event UpdateBonesDelegate UpdateLocal;
		Skeleton Skeleton { get; }
	}

	public class SkeletonDataAsset : ScriptableObject
	{
		[NonSerialized] private SkeletonData skeletonData;

		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (skeletonData == null)
				skeletonData = new SkeletonData();
			return skeletonData;
		}
	}

	/// <summary>
	/// Holds a skeleton built from skeletonDataAsset (an empty one when no asset is set).
	/// </summary>
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		[NonSerialized] private Skeleton skeletonInstance;

		/// <summary>An object set up without a data asset gets a blank one, as if imported with no art.</summary>
		public SkeletonDataAsset SkeletonDataAsset
		{
			get
			{
				if (skeletonDataAsset == null)
					skeletonDataAsset = ScriptableObject.CreateInstance(typeof(SkeletonDataAsset)) as SkeletonDataAsset;
				return skeletonDataAsset;
			}
		}

		public Skeleton skeleton
		{
			get
			{
				if (skeletonInstance == null)
					skeletonInstance = new Skeleton(SkeletonDataAsset.GetSkeletonData(false));
				return skeletonInstance;
			}
		}

		public Skeleton Skeleton { get { return skeleton; } }
	}

	/// <summary>
	/// Each Update advances the animation state by the frame time, then raises UpdateLocal, where the
	/// game overrides bone rotations.
	/// </summary>
	public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation
	{
		[NonSerialized] private Spine.AnimationState stateInstance;

		public Spine.AnimationState state
		{
			get
			{
				if (stateInstance == null)
					stateInstance = new Spine.AnimationState(skeleton.Data);
				return stateInstance;
			}
		}

		public Spine.AnimationState AnimationState { get { return state; } }

		public event UpdateBonesDelegate UpdateLocal;

		protected virtual void Update()
		{
			state.Update(Time.deltaTime);
			if (UpdateLocal != null)
				UpdateLocal(this);
		}
	}

	/// <summary>A skeleton drawn in the UI; it holds its skeleton only.</summary>
	public class SkeletonGraphic : SkeletonRenderer
	{
	}

	/// <summary>Follows a bone of a skeleton; the game only uses its transform as an anchor.</summary>
	public class BoneFollowerPlus : MonoBehaviour
	{
	}

	// Inspector pickers; they only mark fields.
	public abstract class SpineAttributeBase : Attribute
	{
		public string dataField = "";
		public string startsWith = "";
		public bool includeNone = true;
		public bool fallbackToTextField = false;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SpineSlot : SpineAttributeBase
	{
		public bool containsBoundingBox;

		public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBox = false, bool includeNone = true)
		{
			this.startsWith = startsWith;
			this.dataField = dataField;
			this.containsBoundingBox = containsBoundingBox;
			this.includeNone = includeNone;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SpineAttachment : SpineAttributeBase
	{
		public bool returnAttachmentPath, currentSkinOnly, placeholdersOnly;
		public string skinField = "";
		public string slotField = "";

		public SpineAttachment(bool currentSkinOnly = true, bool returnAttachmentPath = false, bool placeholdersOnly = false, string slotField = "", string dataField = "", string skinField = "", bool includeNone = true)
		{
			this.currentSkinOnly = currentSkinOnly;
			this.returnAttachmentPath = returnAttachmentPath;
			this.placeholdersOnly = placeholdersOnly;
			this.slotField = slotField;
			this.dataField = dataField;
			this.skinField = skinField;
			this.includeNone = includeNone;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SpineSkin : SpineAttributeBase
	{
		public SpineSkin(string startsWith = "", string dataField = "", bool includeNone = true)
		{
			this.startsWith = startsWith;
			this.dataField = dataField;
			this.includeNone = includeNone;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SpineBone : SpineAttributeBase
	{
		public SpineBone(string startsWith = "", string dataField = "", bool includeNone = true)
		{
			this.startsWith = startsWith;
			this.dataField = dataField;
			this.includeNone = includeNone;
		}
	}
}
