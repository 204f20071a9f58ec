/*
 * A pooled pickup line that reads "name (quantity)". Setting Quantity redraws the text, so
 * AddQuantity folds repeated pickups into one line. PlayOut plays "Out" and returns the line to
 * the PickupLogManager pool after 0.5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PickupLog : MonoBehaviour {

	public TextMeshProUGUI itemName;
	public Image icon;

	Animator anim;
	[HideInInspector]
	public float time;
	[HideInInspector]
	public Item item;

	int quantity;
	public int Quantity{
		get{
			return quantity;
		}
		set{
			quantity = value;
			SetText();
		}
	}

	public void Init(){
		anim = GetComponent<Animator>();
	}

	/// <summary>
	/// The item is stored before Quantity is set, because the Quantity setter's redraw reads the
	/// item's name.
	/// </summary>
	public void SetItem(Item item, int quantity){
		this.item = item;
		icon.sprite = item.inventoryIcon;
		Quantity = quantity;
	}

	void SetText(){
		// The localized key is "item.", then the item's itemName, then ".name".
		itemName.text = LanguageManager.Instance.GetString("item."+item.itemName+".name")+" ("+Quantity.ToString()+")";
	}

	public void AddQuantity(int quantity){
		Quantity += quantity;
	}

	public void PlayIn(){
		anim.Play("In", 0);
	}

	public void PlayOut(){
		anim.Play("Out", 0);
		StartCoroutine(Remove());
	}

	IEnumerator Remove(){
		yield return new WaitForSeconds(0.5f);
		PickupLogManager.Instance.LogPool = this;
	}
}
