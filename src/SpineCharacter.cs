/*
 * Dresses a Spine character by building skins and setting slot attachments. Init finds the
 * skeleton (a SkeletonAnimation, or else a SkeletonGraphic) and its data, then BuildDefaultSkin
 * puts together a base skin from the body parts for the chosen skin colour and the underwear, plus
 * the default armor skin when useDefaultArmor is set. UpdateArmor layers the equipped armor on top
 * of that base, sets the head gear slots directly, then puts face, hair and facial hair back,
 * because resetting to the setup pose overwrites slot attachments. Init must run before any other
 * method, because every method reads the skeleton or data it sets; Start calls it when autoInit is
 * set. The Set methods copy each change to the optional inventory and hotbar skeletons, while the
 * Next/Previous cycling methods change only the main skeleton.
 */
using System;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using Spine;
using UnityEngine;

#pragma warning disable CS0618 // Type or member is obsolete
#pragma warning disable CS0649 // Field is never assigned to, and will always have its default value null

public class SpineCharacter : MonoBehaviour {

	/// <summary>
	/// The integer value of each colour (Black = 0 … White = 4) indexes hairs and facialHairs, so
	/// each of those arrays needs five entries in this order.
	/// </summary>
	public enum HairColor { Black, Brown, Redhead, Blonde, White }
	/// <summary>
	/// The integer value of each colour indexes skins, so skins needs one entry per value in this
	/// order.
	/// </summary>
	public enum SkinColor { White, Brown, Black, Pale, Yellow }

	/// <summary>
	/// Female turns off every facial hair method and picks the "Woman/" folder for head gear; Male
	/// picks "Man/" or "Big Man/".
	/// </summary>
	public Gender gender;
	/// <summary>
	/// Read only when building male head gear paths, where it picks "Big Man/" over "Man/".
	/// </summary>
	public bool big;

	[Header("Face")]
	public int selectedFace = 0;
	[SpineSlot]
	public string faceSlot;
	[SpineAttachment(slotField = "faceSlot")]
	public string[] faces;

	[Header("Hair")]

	public int selectedHair = 0;
	/// <summary>
	/// Picks the entry of hairs to use; selectedHair then indexes that entry's own array.
	/// </summary>
	public HairColor selectedHairColor = HairColor.Black;
	[SpineSlot]
	public string frontHairSlot;
	[SpineSlot]
	public string backHairSlot;
	/// <summary>
	/// One list per HairColor; an empty front or back name clears that slot instead of setting an
	/// attachment.
	/// </summary>
	public HairList[] hairs;

	[Header("Facial Hair")]
	public int selectedFacialHair = 0;
	public HairColor selectedFacialHairColor = HairColor.Black;
	[SpineSlot]
	public string facialHairSlot;
	/// <summary>
	/// One list per HairColor; an empty name clears facialHairSlot.
	/// </summary>
	public FacialHairList[] facialHairs;

	[Header("Body")]
	public SkinColor selectedSkinColor = SkinColor.White;
	/// <summary>
	/// Each entry names a slot and the attachments taken from the skin-colour skin and put into
	/// defaultSkin under the same names.
	/// </summary>
	public SlotAttachmentList[] bodyParts;

	[Header("Skin Color Map")]
	public SkinColorList[] skins;

	[Header("Armor")]
	public bool updateArmors = false;
	/// <summary>
	/// Head gear slots get attachments set directly by path, not through the equipped skin.
	/// </summary>
	[SpineSlot]
	public string headEquipFront;
	[SpineSlot]
	public string headEquipBack;
	[SpineSlot]
	public string headEquipBack2;
	/// <summary>
	/// Each entry maps a slot to the attachment name under which the armor skin's attachments for
	/// that slot are stored in the equipped skin.
	/// </summary>
	public SlotAttachment[] backEquip;
	public SlotAttachment[] chestEquip;
	public SlotAttachment[] pantsEquip;
	
	[Header("Underwear")]
	[SpineSkin]
	public string underwearSkin;
	/// <summary>
	/// Attachments copied from underwearSkin into defaultSkin, one per entry.
	/// </summary>
	public SlotAttachment[] underwearEquip;

	[Header("Default Armor")]
	public bool useDefaultArmor = false;
	[SpineSkin]
	public string defaultArmorSkin;

	public bool autoInit = false;
	/// <summary>
	/// When set and gender is Female, Init rewrites "/Man" paths in hairs to "/Woman" before
	/// anything is applied.
	/// </summary>
	public bool changeManForWoman = false;


	private SkeletonAnimation skel;
	private SkeletonGraphic skelG;
	private Spine.SkeletonData data;
	/// <summary>
	/// The base skin from BuildDefaultSkin; UpdateArmor reads it, so it must be built first.
	/// </summary>
	private Skin defaultSkin;
	/// <summary>
	/// Set by Init when only a SkeletonGraphic is found; GetDataAsset and GetSkeleton use it to
	/// pick the component.
	/// </summary>
	private bool isGraphic = false;

	/// <summary>
	/// Set from the equipped head armor; SetHair and SetHairColor clear both hair slots while it is
	/// true, but NextHair and the other cycling methods ignore it.
	/// </summary>
	private bool removeHair = false;

	public delegate void UpdateArmorDelegate();
	/// <summary>
	/// Raised at the end of UpdateArmor, after all skeletons are updated.
	/// </summary>
	public event UpdateArmorDelegate ArmorUpdated;

	/// <summary>
	/// Before Init both component fields are null, so calling this earlier throws a
	/// NullReferenceException.
	/// </summary>
	private SkeletonDataAsset GetDataAsset()
	{
		if(isGraphic)
			return skelG.SkeletonDataAsset;
		else
			return skel.SkeletonDataAsset;
	}
	private Skeleton GetSkeleton()
	{
		if(isGraphic)
			return skelG.Skeleton;
		else
			return skel.Skeleton;
	}

	private Skeleton GetInvSkeleton()
	{
		return invSkeleton.Skeleton;
	}

	private Skeleton GetHotbarSkeleton()
	{
		return hotbarSkeleton.Skeleton;
	}

	/// <summary>
	/// Assigned from outside this class; every use checks for null first, so either one may be left
	/// unset.
	/// </summary>
	[HideInInspector] public SkeletonGraphic invSkeleton;
	[HideInInspector] public SkeletonGraphic hotbarSkeleton;

	public void Init()
	{
		skel = GetComponent<SkeletonAnimation>();
		
		// SkeletonAnimation wins when both components exist; the method throws when neither is
		// found, and no later step runs.
		if(skel == null) {
			skelG = GetComponent<SkeletonGraphic>();
			
			if(skelG)
				isGraphic = true;
			else
				throw new Exception("Spine Character must have a skeleton");
		}

		// Only in the Region scene does the renderer get the next sorting order from GameManager.
		if(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
			MeshRenderer m = GetComponent<MeshRenderer>();
			
			if(m) {
				m.sortingOrder = GameManager.Instance.NextSortingOrder;
			}
		}

		data = GetDataAsset().GetSkeletonData(false);

		// Must run before any hair is set, because it rewrites the hair names in place.
		if(changeManForWoman && gender == Gender.Female){
			ManForWoman();
		}

		// Only stores the colour; BuildDefaultSkin, on the next line, is what reads it.
		SetSkinColor(selectedSkinColor);
		BuildDefaultSkin();
		
		// Without useDefaultArmor, face and hair are left for UpdateArmor or a caller to apply.
		if(useDefaultArmor){
			SetFace(selectedFace);
			SetHair(selectedHair, selectedHairColor);
			if(gender == Gender.Male)
				SetFacialHair(selectedFacialHair, selectedFacialHairColor);
		}
	}

	void Start () {

		if(autoInit)
			Init();

		// Subscribes first, then calls the handler once so the current equipment shows right away.
		if(updateArmors){		
			MenuManager.Instance.inventory.EquipmentChanged += UpdateArmorChanged;
			UpdateArmorChanged();
		}

	}

	/// <summary>
	/// Swaps the first "/Man" in each front and back hair name for "/Woman" (e.g. "Hair/Man/Short"
	/// becomes "Hair/Woman/Short"); Substring(firstOccurance + 4) skips the four characters of
	/// "/Man". A match at position 0 is left alone because the test is &gt; 0. Each changed entry
	/// is written back into the array, so a second call finds nothing left to change.
	/// </summary>
	private void ManForWoman(){
		int firstOccurance;
		HairAttachment attachment;
		foreach(HairList list in hairs){
			for(int i = 0; i < list.hairs.Length; i++) {
				firstOccurance = list.hairs[i].frontHair.IndexOf("/Man");
				if(firstOccurance > 0) 
				{
					attachment = list.hairs[i];
					attachment.frontHair = list.hairs[i].frontHair.Substring(0, firstOccurance) + "/Woman" + list.hairs[i].frontHair.Substring(firstOccurance+4);
					list.hairs[i] = attachment;
				}

				firstOccurance = list.hairs[i].backHair.IndexOf("/Man");
				if(firstOccurance > 0) 
				{
					attachment = list.hairs[i];
					attachment.backHair = list.hairs[i].backHair.Substring(0, firstOccurance) + "/Woman" + list.hairs[i].backHair.Substring(firstOccurance+4);
					list.hairs[i] = attachment;
				}
			}
		}
	}

	/// <summary>
	/// Copies every attachment entry from source into destination; when a key exists in both,
	/// source's value replaces destination's.
	/// </summary>
	private static void AddSkinEntries(Skin source, Skin destination) {
		Dictionary<Skin.AttachmentKeyTuple, Attachment> sourceEntries = source.Attachments;
		Dictionary<Skin.AttachmentKeyTuple, Attachment> destinationEntries = destination.Attachments;
		foreach (KeyValuePair<Skin.AttachmentKeyTuple, Attachment> entry in sourceEntries)
			destinationEntries[entry.Key] = entry.Value;
	}

	/// <summary>
	/// Starts a new skin on each call, fills it from the skin-colour skin, the underwear skin and,
	/// if enabled, the default armor skin, then sets it on every skeleton present. Later steps
	/// overwrite earlier ones for the same slot and name.
	/// </summary>
	public void BuildDefaultSkin(){
		defaultSkin = new Skin("Default Skin");
		// For example, selectedSkinColor Brown (1) reads skins[1].skinName.
		Skin tempSkin = data.FindSkin(skins[(int)selectedSkinColor].skinName);
		int curSlot;
		for(int i = 0; i < bodyParts.Length; i++){
			curSlot = data.FindSlotIndex(bodyParts[i].slot);
			for(int j = 0; j < bodyParts[i].attachments.Length; j++) {
				// Stores the colour skin's attachment under the same slot and name in defaultSkin.
				defaultSkin.AddAttachment(curSlot, bodyParts[i].attachments[j], tempSkin.GetAttachment(curSlot, bodyParts[i].attachments[j]));
			}
		}
		tempSkin = data.FindSkin(underwearSkin);
		for(int i = 0; i < underwearEquip.Length; i++){
			curSlot = data.FindSlotIndex(underwearEquip[i].slot);
			defaultSkin.AddAttachment(curSlot, underwearEquip[i].attachment, tempSkin.GetAttachment(curSlot, underwearEquip[i].attachment));
		}

		// Merged last, so default armor entries replace body or underwear entries with the same
		// slot and name.
		if(useDefaultArmor)
			AddSkinEntries(data.FindSkin(defaultArmorSkin), defaultSkin);

		// The pose is reset only with default armor; otherwise the slots keep their current
		// attachments.
		GetSkeleton().SetSkin(defaultSkin);
		if(useDefaultArmor)
			GetSkeleton().SetToSetupPose();

		if(invSkeleton != null)
		{
			GetInvSkeleton().SetSkin(defaultSkin);
			if(useDefaultArmor)
				GetInvSkeleton().SetToSetupPose();
		}
		if(hotbarSkeleton != null)
		{
			GetHotbarSkeleton().SetSkin(defaultSkin);
			if(useDefaultArmor)
				GetHotbarSkeleton().SetToSetupPose();
		}
	}

	/// <summary>
	/// Handler for the inventory's EquipmentChanged event; reads the visible armor for each of the
	/// four places and passes it on.
	/// </summary>
	public void UpdateArmorChanged()
	{
		Inventory inventory = MenuManager.Instance.inventory;
		UpdateArmor(inventory.GetHeadVisual(), inventory.GetBackVisual(), inventory.GetChestVisual(), inventory.GetPantsVisual());
	}

	// Should be called by armor change in inventory
	public void UpdateArmor(Armor head, Armor back, Armor chest, Armor pants)
	{
		// A new skin object is built on every call from defaultSkin, and armor attachments go into
		// it rather than into defaultSkin.
		Skin next = new Skin("EquippedSkin", defaultSkin);

		// Reused for each slot and cleared before each lookup, so attachments from one slot never
		// leak into the next.
		List<Attachment> arm = new List<Attachment>();
		Skin tempSkin = null;

		// Each piece is skipped when its Armor tests false, leaving that place with only the
		// defaultSkin attachments.
		if(back) {
			tempSkin = data.FindSkin(back.skin);

			for(int i = 0; i < backEquip.Length; i++) {
				arm.Clear();
				var slot = data.FindSlotIndex(backEquip[i].slot);
				// Every attachment of the armor skin in this slot is stored under the one
				// configured name; when there are several, each AddAttachment replaces the last,
				// so only the final one found stays.
				tempSkin.FindAttachmentsForSlot(slot, arm);
				for(int j = 0; j < arm.Count; j++) {
					next.AddAttachment(slot, backEquip[i].attachment, arm[j]);
				}
			}
		}
		if(chest) {
			tempSkin = data.FindSkin(chest.skin);

			for(int i = 0; i < chestEquip.Length; i++) {
				arm.Clear();
				var slot = data.FindSlotIndex(chestEquip[i].slot);
                tempSkin.FindAttachmentsForSlot(slot, arm);
				if(arm.Count > 0) {
					for(int j = 0; j < arm.Count; j++)
					{
						next.AddAttachment(slot, chestEquip[i].attachment, arm[j]);
					}
				}
			}
		}
		if(pants) {
			tempSkin = data.FindSkin(pants.skin);

			for(int i = 0; i < pantsEquip.Length; i++) {
				arm.Clear();
				var slot = data.FindSlotIndex(pantsEquip[i].slot);
				tempSkin.FindAttachmentsForSlot(slot, arm);
				for(int j = 0; j < arm.Count; j++) {
					next.AddAttachment(slot, pantsEquip[i].attachment, arm[j]);
				}
			}
		}

		// SetToSetupPose resets slot attachments to the new skin's defaults, which is why head
		// gear, hair and face are set after it.
		GetSkeleton().SetSkin(next);
		GetSkeleton().SetToSetupPose();

		if(invSkeleton != null){
			GetInvSkeleton().SetSkin(next);
			GetInvSkeleton().SetToSetupPose();
		}
		if(hotbarSkeleton != null){
			GetHotbarSkeleton().SetSkin(next);
			GetHotbarSkeleton().SetToSetupPose();
		}
		// Head gear paths are "Humano/" + gender folder + name; e.g. a big male with head.skin
		// "Helmet" gets "Humano/Big Man/Helmet". An empty skinBack or skinBack2 clears that back
		// slot.
		if(head){
			// Set before SetHair so that the hair slots are hidden or shown to match this head
			// gear.
			removeHair = head.removeHair;
			SetHair(selectedHair);
			GetSkeleton().SetAttachment(headEquipFront, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skin);
			if(string.IsNullOrEmpty(head.skinBack))
				GetSkeleton().SetAttachment(headEquipBack, null);
			else
				GetSkeleton().SetAttachment(headEquipBack, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skinBack);

			if(string.IsNullOrEmpty(head.skinBack2))
				GetSkeleton().SetAttachment(headEquipBack2, null);
			else
				GetSkeleton().SetAttachment(headEquipBack2, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skinBack2);
			
			if(invSkeleton != null){
				GetInvSkeleton().SetAttachment(headEquipFront, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skin);
				if(string.IsNullOrEmpty(head.skinBack))
					GetInvSkeleton().SetAttachment(headEquipBack, null);
				else
					GetInvSkeleton().SetAttachment(headEquipBack, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skinBack);
				
				if(string.IsNullOrEmpty(head.skinBack2))
					GetInvSkeleton().SetAttachment(headEquipBack2, null);
				else
					GetInvSkeleton().SetAttachment(headEquipBack2, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skinBack2);
			}
			if(hotbarSkeleton != null){
				GetHotbarSkeleton().SetAttachment(headEquipFront, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skin);
				if(string.IsNullOrEmpty(head.skinBack))
					GetHotbarSkeleton().SetAttachment(headEquipBack, null);
				else
					GetHotbarSkeleton().SetAttachment(headEquipBack, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skinBack);
				
				if(string.IsNullOrEmpty(head.skinBack2))
					GetHotbarSkeleton().SetAttachment(headEquipBack2, null);
				else
					GetHotbarSkeleton().SetAttachment(headEquipBack2, "Humano/" + (gender == Gender.Male ? (big ? "Big Man/" : "Man/") : "Woman/") + head.skinBack2);
			}
		}
		else {
			// With no head gear, hair is shown again and all three head gear slots are cleared on
			// each skeleton.
			removeHair = false;
			SetHair(selectedHair);
			GetSkeleton().SetAttachment(headEquipFront, null);
			GetSkeleton().SetAttachment(headEquipBack, null);
			GetSkeleton().SetAttachment(headEquipBack2, null);
			
			if(invSkeleton != null){
				GetInvSkeleton().SetAttachment(headEquipFront, null);
				GetInvSkeleton().SetAttachment(headEquipBack, null);
				GetInvSkeleton().SetAttachment(headEquipBack2, null);
			}
			if(hotbarSkeleton != null){
				GetHotbarSkeleton().SetAttachment(headEquipFront, null);
				GetHotbarSkeleton().SetAttachment(headEquipBack, null);
				GetHotbarSkeleton().SetAttachment(headEquipBack2, null);
			}
		}

		// Reapplied with the stored colours because the setup pose reset above put the skin's
		// defaults back in these slots.
		SetFace(selectedFace);
		SetHair(selectedHair, selectedHairColor);
		if(gender == Gender.Male)
			SetFacialHair(selectedFacialHair, selectedFacialHairColor);

		if(ArmorUpdated != null)
			ArmorUpdated();
	}

	/// <summary>
	/// Sets the face on every skeleton present; index is stored before use and is not range
	/// checked.
	/// </summary>
	public void SetFace(int index){
		selectedFace = index;
		GetSkeleton().SetAttachment(faceSlot, faces[selectedFace]);
		if(invSkeleton != null)
			GetInvSkeleton().SetAttachment(faceSlot, faces[selectedFace]);
		if(hotbarSkeleton != null)
			GetHotbarSkeleton().SetAttachment(faceSlot, faces[selectedFace]);
	}

	//Delay required for identifying null frames
	public void SetFaceDelay(int index){
		StartCoroutine(DoSetFaceDelay(index));
	}
	IEnumerator DoSetFaceDelay(int index){
		yield return null;
		SetFace(index);
	}

	/// <summary>
	/// Wraps past the end to 0, e.g. with 3 faces index 2 goes to 0; only the main skeleton
	/// changes.
	/// </summary>
	public void NextFace(){
		selectedFace++;
		if(selectedFace > faces.Length - 1)
			selectedFace = 0;
		GetSkeleton().SetAttachment(faceSlot, faces[selectedFace]);
	}
	/// <summary>
	/// Wraps below 0 to the last face, e.g. 0 becomes faces.Length - 1.
	/// </summary>
	public void PreviousFace(){
		selectedFace--;
		if(selectedFace < 0)
			selectedFace = faces.Length - 1;
		GetSkeleton().SetAttachment(faceSlot, faces[selectedFace]);
	}

	/// <summary>
	/// Uses the current hair colour; both slots are cleared when removeHair is true or the name is
	/// empty.
	/// </summary>
	public void SetHair(int index){
		selectedHair = index;
		GetSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		GetSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		if(invSkeleton != null)
		{
			GetInvSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
			GetInvSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		}
        if(hotbarSkeleton != null)
		{
			GetHotbarSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
			GetHotbarSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		}
	}
	/// <summary>
	/// Same as SetHair(int) but also stores the colour, so the hairs entry it reads changes too.
	/// </summary>
	public void SetHair(int index, HairColor color){
		selectedHair = index;
		selectedHairColor = color;
		GetSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		GetSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		if(invSkeleton != null)
		{
			GetInvSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
			GetInvSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		}
        if(hotbarSkeleton != null)
		{
			GetHotbarSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
			GetHotbarSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		}
	}

	//Delay required for identifying null frames
	public void SetHairDelay(int index, HairColor color){
		StartCoroutine(DoSetHair(index, color));
	}
	IEnumerator DoSetHair(int index, HairColor color){
		yield return null;
		SetHair(index, color);
	}

	/// <summary>
	/// Wraps within the current colour's list, ignores removeHair, and changes only the main
	/// skeleton.
	/// </summary>
	public void NextHair(){
		selectedHair++;
		if(selectedHair > hairs[(int)selectedHairColor].hairs.Length - 1)
			selectedHair = 0;
		GetSkeleton().SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		GetSkeleton().SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
	}
	public void PreviousHair(){
		selectedHair--;
		if(selectedHair < 0)
			selectedHair = hairs[(int)selectedHairColor].hairs.Length - 1;
		GetSkeleton().SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		GetSkeleton().SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
	}

	/// <summary>
	/// Keeps selectedHair, so every colour's list must have more entries than that index or the
	/// lookup throws.
	/// </summary>
	public void SetHairColor(HairColor color){
		selectedHairColor = color;
		GetSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		GetSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		if(invSkeleton != null)
		{
			GetInvSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
			GetInvSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		}
        if(hotbarSkeleton != null)
		{
			GetHotbarSkeleton().SetAttachment(frontHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
			GetHotbarSkeleton().SetAttachment(backHairSlot, (removeHair || hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
		}
	}

	/// <summary>
	/// Wraps White (4) back to Black (0), since HairColor has five values; only the main skeleton
	/// changes, and removeHair is ignored.
	/// </summary>
	public void NextHairColor(){
		selectedHairColor++;
		if((int)selectedHairColor > Enum.GetValues(typeof(HairColor)).Length - 1)
			selectedHairColor = 0;
		GetSkeleton().SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		GetSkeleton().SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
	}
	/// <summary>
	/// Decrementing Black gives -1, which the check turns into the last value, White.
	/// </summary>
	public void PreviousHairColor(){
		selectedHairColor--;
		if((int)selectedHairColor < 0)
			selectedHairColor = (HairColor)(Enum.GetValues(typeof(HairColor)).Length - 1);
		GetSkeleton().SetAttachment(frontHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].frontHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].frontHair);
		GetSkeleton().SetAttachment(backHairSlot, (hairs[(int)selectedHairColor].hairs[selectedHair].backHair == "") ? null : hairs[(int)selectedHairColor].hairs[selectedHair].backHair);
	}

	/// <summary>
	/// Does nothing for Female; otherwise uses the current facial hair colour and clears the slot
	/// for an empty name.
	/// </summary>
	public void SetFacialHair(int index){
		if(gender != Gender.Female){
			selectedFacialHair = index;
			GetSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
			if(invSkeleton != null)
				GetInvSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
            if(hotbarSkeleton != null)
				GetHotbarSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}
	/// <summary>
	/// Like SetFacialHair(int) but also stores the colour; Female still makes it a no-op.
	/// </summary>
	public void SetFacialHair(int index, HairColor color){
		if(gender != Gender.Female){
			selectedFacialHair = index;
			selectedFacialHairColor = color;
			GetSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
			if(invSkeleton != null)
				GetInvSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
            if(hotbarSkeleton != null)
				GetHotbarSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}

	//Delay required for identifying null frames
	public void SetFacialHairDelay(int index, HairColor color){
		StartCoroutine(DoSetFacialHair(index, color));
	}
	IEnumerator DoSetFacialHair(int index, HairColor color){
		yield return null;
		SetFacialHair(index, color);
	}

	/// <summary>
	/// Wraps within the current colour's list and changes only the main skeleton; no-op for Female.
	/// </summary>
	public void NextFacialHair(){
		if(gender != Gender.Female){
			selectedFacialHair++;
			if(selectedFacialHair > facialHairs[(int)selectedFacialHairColor].facialHairs.Length - 1)
				selectedFacialHair = 0;
			GetSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}
	/// <summary>
	/// Wraps below 0 to the last entry of the current colour's list; no-op for Female.
	/// </summary>
	public void PreviousFacialHair(){
		if(gender != Gender.Female){
			selectedFacialHair--;
			if(selectedFacialHair < 0)
				selectedFacialHair = facialHairs[(int)selectedFacialHairColor].facialHairs.Length - 1;
			GetSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}

	/// <summary>
	/// Keeps selectedFacialHair, so each colour's list needs at least that many entries plus one.
	/// </summary>
	public void SetFacialHairColor(HairColor color){
		if(gender != Gender.Female){
			selectedFacialHairColor = color;
			GetSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
			if(invSkeleton != null)
				GetInvSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
            if(hotbarSkeleton != null)
				GetHotbarSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}

	/// <summary>
	/// Wraps White back to Black and updates only the main skeleton; no-op for Female.
	/// </summary>
	public void NextFacialHairColor(){
		if(gender != Gender.Female){
			selectedFacialHairColor++;
			if((int)selectedFacialHairColor > Enum.GetValues(typeof(HairColor)).Length - 1)
				selectedFacialHairColor = 0;
			GetSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}
	/// <summary>
	/// Decrementing Black gives -1, which wraps to White; no-op for Female.
	/// </summary>
	public void PreviousFacialHairColor(){
		if(gender != Gender.Female){
			selectedFacialHairColor--;
			if((int)selectedFacialHairColor < 0)
				selectedFacialHairColor = (HairColor)(Enum.GetValues(typeof(HairColor)).Length - 1);
			GetSkeleton().SetAttachment(facialHairSlot, (facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair] == "") ? null : facialHairs[(int)selectedFacialHairColor].facialHairs[selectedFacialHair]);
		}
	}

	/// <summary>
	/// Only stores the value; the skeleton does not change until BuildDefaultSkin runs.
	/// </summary>
	public void SetSkinColor(SkinColor color){
		selectedSkinColor = color;
	}
	/// <summary>
	/// Wraps past White to White (0) of SkinColor, rebuilds defaultSkin, which replaces any
	/// equipped skin on the skeletons, then puts face and hair back.
	/// </summary>
	public void NextSkinColor(){
		selectedSkinColor++;
		if((int)selectedSkinColor > Enum.GetValues(typeof(SkinColor)).Length - 1)
			selectedSkinColor = 0;
		BuildDefaultSkin();
		SetFace(selectedFace);
		SetHair(selectedHair, selectedHairColor);
		if(gender == Gender.Male)
			SetFacialHair(selectedFacialHair, selectedFacialHairColor);
	}
	/// <summary>
	/// Wraps below 0 to the last SkinColor, rebuilds defaultSkin and puts face, hair and, for Male,
	/// facial hair back on.
	/// </summary>
	public void PreviousSkinColor(){
		selectedSkinColor--;
		if((int)selectedSkinColor < 0)
			selectedSkinColor = (SkinColor)(Enum.GetValues(typeof(SkinColor)).Length - 1);
		BuildDefaultSkin();
		SetFace(selectedFace);
		SetHair(selectedHair, selectedHairColor);
		if(gender == Gender.Male)
			SetFacialHair(selectedFacialHair, selectedFacialHairColor);
	}
}
