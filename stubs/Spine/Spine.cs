// Stand-in for the Spine runtime (namespace Spine): skeletons, bones, skins, attachments, animation state and track entries.
// It holds values only; with no art loaded every animation has a duration of 0, so a track completes on its next update.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class Attachment
	{
		public string Name { get; private set; }

		public Attachment(string name)
		{
			Name = name;
		}
	}

	public class Skin
	{
		public struct AttachmentKeyTuple
		{
			public readonly int slotIndex;
			public readonly string name;

			public AttachmentKeyTuple(int slotIndex, string name)
			{
				this.slotIndex = slotIndex;
				this.name = name;
			}
		}

		private readonly Dictionary<AttachmentKeyTuple, Attachment> attachments = new Dictionary<AttachmentKeyTuple, Attachment>();

		public string Name { get; private set; }
		public Dictionary<AttachmentKeyTuple, Attachment> Attachments { get { return attachments; } }

		public Skin(string name)
		{
			Name = name;
		}

		/// <summary>A new skin holding every entry of copyFrom.</summary>
		public Skin(string name, Skin copyFrom) : this(name)
		{
			if (copyFrom != null)
				foreach (var entry in copyFrom.attachments)
					attachments[entry.Key] = entry.Value;
		}

		public void AddAttachment(int slotIndex, string name, Attachment attachment)
		{
			attachments[new AttachmentKeyTuple(slotIndex, name)] = attachment;
		}

		public Attachment GetAttachment(int slotIndex, string name)
		{
			Attachment attachment;
			attachments.TryGetValue(new AttachmentKeyTuple(slotIndex, name), out attachment);
			return attachment;
		}

		public void FindAttachmentsForSlot(int slotIndex, List<Attachment> found)
		{
			foreach (var entry in attachments)
				if (entry.Key.slotIndex == slotIndex)
					found.Add(entry.Value);
		}
	}

	public class Animation
	{
		public string Name { get; private set; }
		/// <summary>No art is loaded, so every animation lasts 0 seconds.</summary>
		public float duration;
		public float Duration { get { return duration; } set { duration = value; } }

		public Animation(string name, float duration)
		{
			Name = name;
			this.duration = duration;
		}
	}

	public class EventData
	{
		public string Name { get; private set; }

		public EventData(string name)
		{
			Name = name;
		}
	}

	/// <summary>A keyframe event; with no art none is ever raised.</summary>
	public class Event
	{
		public EventData Data { get; private set; }

		public Event(EventData data)
		{
			Data = data;
		}
	}

	/// <summary>
	/// Skeleton setup data. Without art, any slot or skin asked for by name exists (empty) from then on.
	/// </summary>
	public class SkeletonData
	{
		private readonly List<string> slots = new List<string>();
		private readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();
		private readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

		public Skin FindSkin(string skinName)
		{
			if (skinName == null) return null;
			Skin skin;
			if (!skins.TryGetValue(skinName, out skin))
			{
				skin = new Skin(skinName);
				skins[skinName] = skin;
			}
			return skin;
		}

		public int FindSlotIndex(string slotName)
		{
			if (slotName == null) return -1;
			int index = slots.IndexOf(slotName);
			if (index == -1)
			{
				slots.Add(slotName);
				index = slots.Count - 1;
			}
			return index;
		}

		public Animation FindAnimation(string animationName)
		{
			if (animationName == null) return null;
			Animation animation;
			if (!animations.TryGetValue(animationName, out animation))
			{
				animation = new Animation(animationName, 0);
				animations[animationName] = animation;
			}
			return animation;
		}
	}

	public class Bone
	{
		public string Name { get; private set; }
		// The runtime's own fields, read directly by the game.
		public float rotation;
		public float worldX, worldY;

		public float Rotation { get { return rotation; } set { rotation = value; } }
		public float WorldX { get { return worldX; } }
		public float WorldY { get { return worldY; } }

		public Bone(string name)
		{
			Name = name;
		}

		public void SetToSetupPose()
		{
			rotation = 0;
		}
	}

	/// <summary>
	/// A skeleton instance: flip, skin, bones and the attachment shown in each slot.
	/// </summary>
	public class Skeleton
	{
		private readonly Dictionary<string, Bone> bones = new Dictionary<string, Bone>();
		private readonly Dictionary<string, string> slotAttachments = new Dictionary<string, string>();

		public SkeletonData Data { get; private set; }
		public Skin Skin { get; private set; }
		public bool FlipX { get; set; }

		public Skeleton(SkeletonData data)
		{
			Data = data;
		}

		/// <summary>Bones have no setup data here, so a bone asked for by name is made at its setup pose.</summary>
		public Bone FindBone(string boneName)
		{
			if (boneName == null) return null;
			Bone bone;
			if (!bones.TryGetValue(boneName, out bone))
			{
				bone = new Bone(boneName);
				bones[boneName] = bone;
			}
			return bone;
		}

		public void SetAttachment(string slotName, string attachmentName)
		{
			slotAttachments[slotName] = attachmentName;
		}

		public void SetSkin(Skin newSkin)
		{
			Skin = newSkin;
		}

		public void SetSkin(string skinName)
		{
			Skin = Data.FindSkin(skinName);
		}

		public void SetToSetupPose()
		{
			SetBonesToSetupPose();
			SetSlotsToSetupPose();
		}

		public void SetBonesToSetupPose()
		{
			foreach (var bone in bones.Values)
				bone.SetToSetupPose();
		}

		/// <summary>No slot has setup attachments without art, so every slot is emptied.</summary>
		public void SetSlotsToSetupPose()
		{
			slotAttachments.Clear();
		}
	}

	/// <summary>
	/// One animation playing (or queued) on a track.
	/// </summary>
	public class TrackEntry
	{
		public Animation animation;
		public int trackIndex;
		public bool loop;
		public float delay, trackTime, trackEnd = float.MaxValue, timeScale = 1, mixTime, mixDuration;
		public TrackEntry next;
		internal bool completed;

		public Animation Animation { get { return animation; } }
		public float TrackTime { get { return trackTime; } set { trackTime = value; } }
		public float TimeScale { get { return timeScale; } set { timeScale = value; } }
		public float MixTime { get { return mixTime; } set { mixTime = value; } }

		public event AnimationState.TrackEntryDelegate Start, End, Complete;

		internal void OnStart() { if (Start != null) Start(this); }
		internal void OnEnd() { if (End != null) End(this); }
		internal void OnComplete() { if (Complete != null) Complete(this); }
	}

	/// <summary>
	/// Tracks of entries advanced by Update. Each animation lasts 0 s, so a non-looping entry fires
	/// Complete on its first update; queued entries start once their delay has passed; an empty
	/// animation ends its track after its mix duration.
	/// </summary>
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

		private static readonly Animation EmptyAnimation = new Animation("<empty>", 0);

		private readonly List<TrackEntry> tracks = new List<TrackEntry>();
		private readonly SkeletonData data;

		public float TimeScale = 1;

		public event TrackEntryDelegate Start, End, Complete;
		public event TrackEntryEventDelegate Event;

		public AnimationState(SkeletonData data)
		{
			this.data = data;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, Find(animationName), loop);
		}

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			var entry = NewEntry(trackIndex, animation, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return AddAnimation(trackIndex, Find(animationName), loop, delay);
		}

		/// <summary>Like the runtime, a name that is no animation (null) is refused at once.</summary>
		private Animation Find(string animationName)
		{
			Animation animation = data.FindAnimation(animationName);
			if (animation == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return animation;
		}

		/// <summary>
		/// Queues after the last entry of the track. A delay of 0 or less counts from the end of the
		/// previous entry; with no art that end is now.
		/// </summary>
		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			var last = GetCurrent(trackIndex);
			if (last == null)
			{
				var first = NewEntry(trackIndex, animation, loop);
				first.delay = delay;
				SetCurrent(trackIndex, first);
				return first;
			}
			while (last.next != null)
				last = last.next;
			var entry = NewEntry(trackIndex, animation, loop);
			if (delay <= 0)
				delay += Math.Max(last.animation.duration, last == tracks[trackIndex] ? last.trackTime : 0);
			entry.delay = delay;
			last.next = entry;
			return entry;
		}

		public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
		{
			var entry = SetAnimation(trackIndex, EmptyAnimation, false);
			entry.mixDuration = mixDuration;
			entry.trackEnd = mixDuration;
			return entry;
		}

		public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
		{
			if (delay <= 0) delay -= mixDuration;
			var entry = AddAnimation(trackIndex, EmptyAnimation, false, delay);
			entry.mixDuration = mixDuration;
			entry.trackEnd = mixDuration;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			var current = GetCurrent(trackIndex);
			if (current == null) return;
			tracks[trackIndex] = null;
			OnEnd(current);
		}

		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				var current = tracks[i];
				if (current == null) continue;

				float step = delta * current.timeScale;
				if (current.delay > 0)
				{
					current.delay -= step;
					if (current.delay > 0) continue;
					step = -current.delay;
					current.delay = 0;
				}
				current.trackTime += step;
				if (current.mixTime < current.mixDuration)
					current.mixTime = Math.Min(current.mixDuration, current.mixTime + step);

				if (!current.loop && !current.completed && current.trackTime >= current.animation.duration)
				{
					current.completed = true;
					current.OnComplete();
					if (Complete != null) Complete(current);
				}
				if (tracks[i] != current) continue;

				var next = current.next;
				if (next != null)
				{
					if (current.trackTime - next.delay >= 0)
					{
						next.trackTime = current.trackTime - next.delay;
						next.delay = 0;
						current.next = null;
						tracks[i] = next;
						OnEnd(current);
						OnStart(next);
					}
				}
				else if (current.trackTime >= current.trackEnd)
				{
					tracks[i] = null;
					OnEnd(current);
				}
			}
		}

		private TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
		{
			return new TrackEntry { trackIndex = trackIndex, animation = animation, loop = loop };
		}

		private void SetCurrent(int trackIndex, TrackEntry entry)
		{
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			var from = tracks[trackIndex];
			tracks[trackIndex] = entry;
			if (from != null)
			{
				from.next = null;
				OnEnd(from);
			}
			OnStart(entry);
		}

		private void OnStart(TrackEntry entry) { entry.OnStart(); if (Start != null) Start(entry); }
		private void OnEnd(TrackEntry entry) { entry.OnEnd(); if (End != null) End(entry); }
	}
}
