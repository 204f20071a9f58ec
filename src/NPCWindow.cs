/*
 * A window for inspecting and editing one NPC. Open copies the NPCData into the UI: gender picks
 * which Spine character is shown, the six equipment slots are filled through the Set*Equip
 * methods, and the job, work stations, WP and bed status are shown before base Open runs. The
 * player edits the slots and the name field; Close reads the slots back into the data, asks the
 * NPC to refresh its equipment, clears currentNPCData and raises Closed. Jobs are picked through
 * MenuManager's shared SelectJob panel, which is subscribed to for a single answer. Work-station
 * rows are reused through a static queue shared by every NPCWindow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NPCWindow : Window {

	/// <summary>
	/// Raised at the end of Close, after the slots are written back and currentNPCData has been set
	/// to null.
	/// </summary>
	public event GameManager.EmptyDelegate Closed;

	public TMP_InputField npcName;
	[HideInInspector]
	public EntityManager.NPCData currentNPCData;
	public TextMeshProUGUI wpLabel;
	public RectTransform jobShow;
	public TextMeshProUGUI jobLevelLabel, jobNameLabel;
	JobLevel currentJob;
	public SpineCharacter maleSpineChar, femaleSpineChar;
	SpineCharacter currentSpineChar;
	public Button selectJobButton;
	public WorkStationViewer workStationPrefab;
	public RectTransform workStationContent;
	public List<WorkStationViewer> currentWorkStations = new List<WorkStationViewer>();
	/// <summary>
	/// Static, so every NPCWindow draws from and returns to the same queue. A parked viewer stays
	/// where it was instantiated and keeps the npcWindow it was given then.
	/// </summary>
	readonly static Queue<WorkStationViewer> workStationPool = new Queue<WorkStationViewer>();

	public ItemSlot headEquip;
	public ItemSlot chestEquip;
	public ItemSlot backEquip;
	public ItemSlot pantsEquip;
	public ItemSlot weaponEquip;
	public ItemSlot ammoEquip;
	public Image bedStatus;
	public Sprite bedNotAssignedSprite;
	public Sprite bedAssignedSprite;
	public Color bedNotAssignedColor;
	public Color bedAssignedColor;

	/// <summary>
	/// The getters return null for an empty slot, and also when the stack holds an item of another
	/// type, because the as-cast yields null.
	/// </summary>
	public Armor GetHeadEquip(){
		if(headEquip.ItemStack)
			return (headEquip.ItemStack.Item as Armor);
		return null;
	}

	public Armor GetChestEquip(){
		if(chestEquip.ItemStack)
			return (chestEquip.ItemStack.Item as Armor);
		return null;
	}

	public Armor GetBackEquip(){
		if(backEquip.ItemStack)
			return (backEquip.ItemStack.Item as Armor);
		return null;
	}

	public Armor GetPantsEquip(){
		if(pantsEquip.ItemStack)
			return (pantsEquip.ItemStack.Item as Armor);
		return null;
	}

	public Weapon GetWeaponEquip(){
		if(weaponEquip.ItemStack)
			return (weaponEquip.ItemStack.Item as Weapon);
		return null;
	}

	public Ammo GetAmmoEquip(){
		if(ammoEquip.ItemStack)
			return (ammoEquip.ItemStack.Item as Ammo);
		return null;
	}

	/// <summary>
	/// With null, the slot's stack is destroyed at once rather than at the end of the frame.
	/// Otherwise the item is taken only if it is Armor of type Head: an existing stack gets the new
	/// item, and an empty slot gets a new stack from the inventory. Any other item is ignored
	/// without notice.
	/// </summary>
	public void SetHeadEquip(Item item){
		if(item == null){
			if(headEquip.ItemStack){
				DestroyImmediate(headEquip.ItemStack.gameObject);
			}
		} else {
			if(item is Armor){
				if((item as Armor).armorType == ArmorType.Head){
					if(headEquip.ItemStack){
						headEquip.ItemStack.Item = item;
					} else {
						MenuManager.Instance.inventory.CreateItemStack(item, headEquip.transform);
					}
				}
			}
		}
	}

	public void SetChestEquip(Item item){
		if(item == null){
			if(chestEquip.ItemStack){
				DestroyImmediate(chestEquip.ItemStack.gameObject);
			}
		} else {
			if(item is Armor){
				if((item as Armor).armorType == ArmorType.Chest){
					if(chestEquip.ItemStack){
						chestEquip.ItemStack.Item = item;
					} else {
						MenuManager.Instance.inventory.CreateItemStack(item, chestEquip.transform);
					}
				}
			}
		}
	}

	public void SetBackEquip(Item item){
		if(item == null){
			if(backEquip.ItemStack){
				DestroyImmediate(backEquip.ItemStack.gameObject);
			}
		} else {
			if(item is Armor){
				if((item as Armor).armorType == ArmorType.Back){
					if(backEquip.ItemStack){
						backEquip.ItemStack.Item = item;
					} else {
						MenuManager.Instance.inventory.CreateItemStack(item, backEquip.transform);
					}
				}
			}
		}
	}

	public void SetPantsEquip(Item item){
		if(item == null){
			if(pantsEquip.ItemStack){
				DestroyImmediate(pantsEquip.ItemStack.gameObject);
			}
		} else {
			if(item is Armor){
				if((item as Armor).armorType == ArmorType.Pants){
					if(pantsEquip.ItemStack){
						pantsEquip.ItemStack.Item = item;
					} else {
						MenuManager.Instance.inventory.CreateItemStack(item, pantsEquip.transform);
					}
				}
			}
		}
	}

	/// <summary>
	/// Unlike the armor setters, any Weapon is accepted, with no subtype check.
	/// </summary>
	public void SetWeaponEquip(Item item){
		if(item == null){
			if(weaponEquip.ItemStack){
				DestroyImmediate(weaponEquip.ItemStack.gameObject);
			}
		} else {
			if(item is Weapon){
				if(weaponEquip.ItemStack){
					weaponEquip.ItemStack.Item = item;
				} else {
					MenuManager.Instance.inventory.CreateItemStack(item, weaponEquip.transform);
				}
			}
		}
	}

	/// <summary>
	/// Accepts any Ammo; other items leave the slot as it was.
	/// </summary>
	public void SetAmmoEquip(Item item){
		if(item == null){
			if(ammoEquip.ItemStack){
				DestroyImmediate(ammoEquip.ItemStack.gameObject);
			}
		} else {
			if(item is Ammo){
				if(ammoEquip.ItemStack){
					ammoEquip.ItemStack.Item = item;
				} else {
					MenuManager.Instance.inventory.CreateItemStack(item, ammoEquip.transform);
				}
			}
		}
	}

	public void Open(EntityManager.NPCData npcData){
		currentNPCData = npcData;
		// Registered with the NPC's world position, so npcData.npc must exist when the window
		// opens.
		GameManager.Instance.RegisterOpenWindow(this, npcData.npc.transform.position);
		if(npcData.gender == Gender.Male){
			maleSpineChar.gameObject.SetActive(true);
			femaleSpineChar.gameObject.SetActive(false);
			currentSpineChar = maleSpineChar;
		} else {
			maleSpineChar.gameObject.SetActive(false);
			femaleSpineChar.gameObject.SetActive(true);
			currentSpineChar = femaleSpineChar;
		}
		// A null name shows as "Villager".
		npcName.text = npcData.name ?? "Villager";
		SetHeadEquip(npcData.headEquip);
		SetChestEquip(npcData.chestEquip);
		SetBackEquip(npcData.backEquip);
		SetPantsEquip(npcData.pantsEquip);
		SetWeaponEquip(npcData.mainHand);
		// secondHand goes into the ammo slot and is shown only if it is Ammo.
		SetAmmoEquip(npcData.secondHand);
		currentSpineChar.SetSkinColor(npcData.skinColor);
		currentSpineChar.SetFace(npcData.face);
		currentSpineChar.SetHair(npcData.hair, npcData.hairColor);
		currentSpineChar.SetFacialHair(npcData.facialHair, npcData.facialHairColor);
		// Armor is read back from the slots rather than from the data, so the preview shows only
		// what the setters accepted.
		currentSpineChar.UpdateArmor(GetHeadEquip(), GetBackEquip(), GetChestEquip(), GetPantsEquip());
		currentJob = npcData.CurrentJob;
		CheckJobButton();
		ListWorkStations();
		UpdateWP();
		// A bed counts as assigned whenever bedPosition differs from the default WorkPosition.
		if(npcData.bedPosition != default(WorkPosition)){
			bedStatus.sprite = bedAssignedSprite;
			bedStatus.color = bedAssignedColor;
		} else {
			bedStatus.sprite = bedNotAssignedSprite;
			bedStatus.color = bedNotAssignedColor;
		}
		// base.Open runs last, after every widget has been filled.
		base.Open();
	}

	/// <summary>
	/// Clears the job in both the window and the data. Unlike SelectJobEvent, it also rebuilds the
	/// work-station list.
	/// </summary>
	public void RemoveJob(){
		currentJob = default(JobLevel);
		currentNPCData.CurrentJob = currentJob;
		CheckJobButton();
		UpdateWP();
		ListWorkStations();
	}

	/// <summary>
	/// Both handlers are attached before Show, and each handler detaches both. One pick or one
	/// cancel therefore ends the subscription, and the next SelectJob does not subscribe twice.
	/// </summary>
	public void SelectJob(){
		SelectJob select = MenuManager.Instance.selectJob;
		select.Refresh(currentNPCData);
		select.Select += SelectJobEvent;
		select.CancelSelect += CancelSelectJobEvent;
		select.Show();
	}

	void SelectJobEvent(JobLevel jobLevel){
		SelectJob select = MenuManager.Instance.selectJob;
		select.Select -= SelectJobEvent;
		select.CancelSelect -= CancelSelectJobEvent;
		currentNPCData.CurrentJob = jobLevel;
		currentJob = jobLevel;
		CheckJobButton();
		UpdateWP();
	}

	void CancelSelectJobEvent(){
		SelectJob select = MenuManager.Instance.selectJob;
		select.Select -= SelectJobEvent;
		select.CancelSelect -= CancelSelectJobEvent;
	}

	/// <summary>
	/// A name of fewer than 3 characters after trimming is rejected and the stored name is put
	/// back; "  Al " trims to "Al" and fails. An accepted name is stored untrimmed.
	/// </summary>
	public void ValidateNPCName(){
		if(npcName.text.Trim().Length < 3){
			MessageManager.Instance.AddLangMessage("Invalid Name");
			npcName.text = currentNPCData.name;
		} else {
			currentNPCData.name = npcName.text;
			if(currentNPCData.npc)
				currentNPCData.npc.UpdateName();
		}
	}

	void CheckJobButton(){
		if(currentJob.job == Job.None){
			selectJobButton.gameObject.SetActive(true);
			jobShow.gameObject.SetActive(false);
		} else {
			selectJobButton.gameObject.SetActive(false);
			jobShow.gameObject.SetActive(true);
			// The label key is "job." followed by the Job enum member's name.
			jobNameLabel.text = LanguageManager.Instance.GetString("job."+System.Enum.GetName(typeof(Job), currentJob.job));
			jobLevelLabel.text = currentJob.level.ToString();
		}
	}

	public void UpdateWP(){
		// Shows the data's current and maximum WP, for example "WP 3/5".
		wpLabel.text = "WP "+currentNPCData.CurrentWP+"/"+currentNPCData.MaxWP;
	}

	/// <summary>
	/// Parks every current viewer first, then takes one per work position, so the rows match
	/// workPositions one to one.
	/// </summary>
	void ListWorkStations(){
		for(int i=0; i<currentWorkStations.Count; i++){
			WorkStationPool = currentWorkStations[i];
		}
		currentWorkStations.Clear();
		for(int i=0; i<currentNPCData.workPositions.Count; i++){
			WorkStationViewer viewer = WorkStationPool;
			viewer.SetItem(currentNPCData.workPositions[i], currentNPCData);
			currentWorkStations.Add(viewer);
		}
	}

	public WorkStationViewer WorkStationPool{
		get{
			// Skips queued viewers that Unity has destroyed, so no dead object is handed out.
			while(workStationPool.Count > 0 && workStationPool.Peek() == null)
				workStationPool.Dequeue();
			// With an empty queue, a new viewer is created under this window's content and bound
			// to this window.
			if(workStationPool.Count == 0){
				WorkStationViewer viewer = Instantiate(workStationPrefab, workStationContent);
				viewer.npcWindow = this;
				return viewer;
			}
			WorkStationViewer _viewer = workStationPool.Dequeue();
			_viewer.gameObject.SetActive(true);
			return _viewer;
		}
		// Parking a viewer deactivates it and queues it for reuse.
		set{
			value.gameObject.SetActive(false);
			workStationPool.Enqueue(value);
		}
	}

	/// <summary>
	/// Writes every slot back into the data, including a null for each empty or mismatched slot:
	/// the weapon slot to mainHand and the ammo slot to secondHand.
	/// </summary>
	public override void Close(){
		GameManager.Instance.UnregisterOpenWindow(this);
		currentNPCData.headEquip = GetHeadEquip();
		currentNPCData.chestEquip = GetChestEquip();
		currentNPCData.pantsEquip = GetPantsEquip();
		currentNPCData.backEquip = GetBackEquip();
		currentNPCData.mainHand = GetWeaponEquip();
		currentNPCData.secondHand = GetAmmoEquip();
		if(currentNPCData.npc)
			currentNPCData.npc.UpdateAllEquips();
		currentNPCData = null;
		if(Closed != null)
			Closed();
		base.Close();
	}

	/// <summary>
	/// Only calls base Close(false). It skips unregistering, the equipment write-back and the
	/// Closed event, and currentNPCData stays set.
	/// </summary>
	public void SoftClose(){
		base.Close(false);
	}
}
