/*
 * Shows a tooltip panel for the item under the mouse pointer. Each LateUpdate raycasts the UI at
 * the pointer and takes the first hit that carries an ItemDescriptionCaller. If the pointer has
 * stayed still long enough and that caller is new, SetItem fills the panel and fades it in.
 * Otherwise, while over a caller, the panel is shifted so it stays on screen. Leaving every caller
 * fades the panel out once and clears the remembered caller, so the same caller can show it again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemDescription : MonoBehaviour {
	public Image icon;
	public TextMeshProUGUI itemName;
	public TextMeshProUGUI itemClass;
	public TextMeshProUGUI power;
	public TextMeshProUGUI powerType;
	public TextMeshProUGUI description;
	public TextMeshProUGUI itemID;
	public RectTransform powerPanel;
	public RectTransform resistancesPanel;
	public RectTransform heatPanel;
	public RectTransform coldPanel;
	public TextMeshProUGUI heatValue;
	public TextMeshProUGUI coldValue;
	[Space]
	[Tooltip("Maximum distance from last mouse position registered to determine if it is stopped.")]
	public float mouseStoppedThreshold = 0f;
	[Tooltip("How much time the mouse should keep inside the threshold to be declared stopped.")]
	public float timeToCheckStopped;
	[Header("Item Rarity colors")]
	public Color normalColor = Color.white;
	public Color uncommonColor = Color.white;
	public Color rareColor = Color.white;
	public Color legendaryColor = Color.white;
	public RectTransform ingredientsPanel;
	/// <summary>
	/// Recipe rows shown by SetItem; a recipe longer than this array only shows its first entries.
	/// </summary>
	public Ingredient[] ingredients;
	private Animator anim;
	/// <summary>
	/// The pointer event and hit list are created once in Start and reused by every LateUpdate
	/// raycast.
	/// </summary>
	private PointerEventData pe;
	private List<RaycastResult> hits;
	private Vector3 mousePosition;
	/// <summary>
	/// Time.time after which the pointer counts as stopped; pushed forward whenever the pointer
	/// moves past the threshold.
	/// </summary>
	private float timer;
	private bool showing;
	/// <summary>
	/// Caller whose item is on display, so SetItem runs once per caller instead of every frame.
	/// </summary>
	private ItemDescriptionCaller settedCaller;
	private RectTransform rectTransform;
	/// <summary>
	/// Local position the panel had in Start; every on-screen adjustment starts from it again.
	/// </summary>
	private Vector2 pos;


	void Start() {
		rectTransform = transform as RectTransform;
		anim = GetComponent<Animator>();
		showing = false;
		pe = new PointerEventData(EventSystem.current);
		hits = new List<RaycastResult>();
		pos = transform.localPosition;
	}

	void LateUpdate() {
		// Movement beyond the threshold moves the reference point and restarts the wait.
		if (Vector3.Distance(Input.mousePosition, mousePosition) > mouseStoppedThreshold) {
			mousePosition = Input.mousePosition;
			timer = Time.time + timeToCheckStopped;
		}
		pe.position = Input.mousePosition;
		ItemDescriptionCaller itemDescriptionCaller = null;
		EventSystem.current.RaycastAll(pe, hits);
		// Hits are checked in RaycastAll's order and only the first caller found is used.
		for (int i = 0; i < hits.Count; i++) {
			ItemDescriptionCaller idc = hits[i].gameObject.GetComponent<ItemDescriptionCaller>();
			if (idc) {
				itemDescriptionCaller = idc;
				break;
			}
		}
		if (itemDescriptionCaller) {
			// Display a new caller only once the pointer has been still and the caller actually
			// holds an item.
			if (Time.time > timer && itemDescriptionCaller.item && itemDescriptionCaller != settedCaller) {
				settedCaller = itemDescriptionCaller;
				SetItem(itemDescriptionCaller.item, itemDescriptionCaller.showIngredients);
			} else {
				Vector3 localP = pos;
				// Near the right edge (within the panel width plus 15 pixels), x is mirrored so
				// the panel sits on the other side.
				if (Input.mousePosition.x > Screen.width - (rectTransform.sizeDelta.x + 15f)) {
					localP.x = -(pos.x + rectTransform.sizeDelta.x);
				}

				// y2 is the distance from the screen top to the pointer plus the panel height.
				// With a height of 1080, pointer y 100 and panel height 200, y2 is 1180, so
				// localP.y rises by 100.
				float y2 = (Screen.height - Input.mousePosition.y) + rectTransform.sizeDelta.y;
				if (y2 > Screen.height) {
					localP.y -= (Screen.height - y2);
				}

				transform.localPosition = localP;
			}
		} else {
			if (showing) {
				showing = false;
				settedCaller = null;
				FadeOut();
			}
		}
	}

	public void FadeIn() {
		anim.Play("FadeIn");
	}

	public void FadeOut() {
		anim.Play("FadeOut");
	}

	public void SetItem(Item item, bool showIngredients) {
		// Makes the current pointer position the reference for the next stillness check.
		mousePosition = Input.mousePosition;
		icon.sprite = item.inventoryIcon;
		itemName.text = LanguageManager.Instance.GetItemName(item);
		description.text = LanguageManager.Instance.GetItemDescription(item);
		// The description line is hidden when the localized text is empty.
		description.enabled = description.text != "";
		itemClass.text = LanguageManager.Instance.GetItemClass(item);

		if (string.IsNullOrEmpty(itemClass.text)) itemClass.gameObject.SetActive(false);
		else itemClass.gameObject.SetActive(true);

		if (GameManager.Instance.AdminMode) {
			itemID.text = "ID: " + item.id;
			itemID.gameObject.SetActive(true);
		} else itemID.gameObject.SetActive(false);

		// Each item kind puts its main stat in the shared power panel with its own label; only
		// Armor can show the resistances panel.
		if (item is Weapon) {
			resistancesPanel.gameObject.SetActive(false);
			power.text = (item as Weapon).damage.ToString();
			powerType.text = LanguageManager.Instance.GetString("stat.Damage");
			powerPanel.gameObject.SetActive(true);
		} else if (item is Armor) {
			Armor armor = (item as Armor);
			power.text = armor.defense.ToString();
			powerType.text = LanguageManager.Instance.GetString("stat.Defense");
			powerPanel.gameObject.SetActive(true);

			// The resistances panel appears only if heat or cold is nonzero, and each sub-panel
			// only for its own nonzero value.
			if (armor.heatRes != 0 || armor.coldRes != 0) {
				if (armor.heatRes != 0) {
					heatValue.text = armor.heatRes.ToString();
					heatPanel.gameObject.SetActive(true);
				} else heatPanel.gameObject.SetActive(false);

				if (armor.coldRes != 0) {
					coldValue.text = armor.coldRes.ToString();
					coldPanel.gameObject.SetActive(true);
				} else coldPanel.gameObject.SetActive(false);

				resistancesPanel.gameObject.SetActive(true);
			} else resistancesPanel.gameObject.SetActive(false);
		} else if (item is ToolItem) {
			resistancesPanel.gameObject.SetActive(false);
			power.text = (item as ToolItem).strength.ToString();
			powerType.text = LanguageManager.Instance.GetString("stat.Power");
			powerPanel.gameObject.SetActive(true);
		} else if (item is Ammo) {
			resistancesPanel.gameObject.SetActive(false);
			power.text = (item as Ammo).damage.ToString();
			powerType.text = LanguageManager.Instance.GetString("stat.Damage");
			powerPanel.gameObject.SetActive(true);
		} else {
			resistancesPanel.gameObject.SetActive(false);
			powerPanel.gameObject.SetActive(false);
			power.text = "";
			powerType.text = "";
		}

		// Slots past the recipe length are cleared with a null item. For example, with 4 slots and
		// a 2-entry recipe, slots 2 and 3 are emptied.
		if (showIngredients && item.recipe.Count > 0) {
			ingredientsPanel.gameObject.SetActive(true);
			for (int i = 0; i < ingredients.Length; i++) {
				if (i >= item.recipe.Count) ingredients[i].SetItem(null, 0);
				else ingredients[i].SetItem(item.recipe[i].item, item.recipe[i].quantity);
			}
		} else ingredientsPanel.gameObject.SetActive(false);

		showing = true;
		FadeIn();
	}
}
