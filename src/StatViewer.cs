/*
 * Shows one player attribute, chosen by attribute, in a TextMeshPro text. Start writes the current
 * value and subscribes to the matching change event on the player's EntityInfo. HP, Stamina, Food
 * and Water show "current / max", while Defense, Cold and Heat show the value alone. Attack
 * instead listens to the hands' MainHandChanged and shows the main-hand weapon's damage. HealedHP
 * and unlisted values leave the text as set in the scene.
 */
using System;
using TMPro;
using UnityEngine;

public class StatViewer : MonoBehaviour
{
	public CharAttribute attribute;
	public TextMeshProUGUI text;

	private void Start()
	{		
		switch (attribute)
		{
			case CharAttribute.HP:
				// With CurrentHp 45 and MaxHp 100 the text reads "45 / 100".
				text.text = string.Format("{0} / {1}", GameManager.Instance.player.Entity.EntityInfo.CurrentHp, GameManager.Instance.player.Entity.EntityInfo.MaxHp);
				GameManager.Instance.player.Entity.EntityInfo.HpChanged += OnChange;
				break;

			case CharAttribute.Stamina:
				text.text = string.Format("{0} / {1}", GameManager.Instance.player.Entity.EntityInfo.CurrentStamina, GameManager.Instance.player.Entity.EntityInfo.MaxStamina);
				GameManager.Instance.player.Entity.EntityInfo.StaminaChanged += OnChange;
				break;

			case CharAttribute.Food:
				text.text = string.Format("{0} / {1}", GameManager.Instance.player.Entity.EntityInfo.CurrentHunger, GameManager.Instance.player.Entity.EntityInfo.MaxHunger);
				GameManager.Instance.player.Entity.EntityInfo.HungerChanged += OnChange;
				break;

			case CharAttribute.Water:
				text.text = string.Format("{0} / {1}", GameManager.Instance.player.Entity.EntityInfo.CurrentThirst, GameManager.Instance.player.Entity.EntityInfo.MaxThirst);
				GameManager.Instance.player.Entity.EntityInfo.ThirstChanged += OnChange;
				break;

			case CharAttribute.Attack:
				// Shows damage only when a main-hand stack exists and holds a Weapon; an empty
				// hand or a non-weapon item shows "0 - 0".
				if (MenuManager.Instance.hands.MainHand && (MenuManager.Instance.hands.MainHand.Item as Weapon) is Item item && item is Weapon)
					text.text = (item as Weapon).damage.ToString();
				else
					text.text = "0 - 0";
				MenuManager.Instance.hands.MainHandChanged += OnChangeAttack;
				break;

			case CharAttribute.Defense:
				text.text = GameManager.Instance.player.Entity.EntityInfo.Defense.ToString();
				GameManager.Instance.player.Entity.EntityInfo.DefenseChanged += OnChange;
				break;

			case CharAttribute.Cold:
				text.text = GameManager.Instance.player.Entity.EntityInfo.ColdResistance.ToString();
				GameManager.Instance.player.Entity.EntityInfo.ColdResChanged += OnChange;
				break;

			case CharAttribute.Heat:
				text.text = GameManager.Instance.player.Entity.EntityInfo.HeatResistance.ToString();
				GameManager.Instance.player.Entity.EntityInfo.HeatResChanged += OnChange;
				break;

			case CharAttribute.HealedHP:
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Takes the new current value from args.Amount and rereads the maximum from EntityInfo, so one
	/// handler serves every subscribed event, with the attribute field choosing the format.
	/// </summary>
	private void OnChange(object sender, AttributeEventArgs args)
	{
		switch (attribute)
		{
			case CharAttribute.HP:
				text.text = string.Format("{0} / {1}", args.Amount, GameManager.Instance.player.Entity.EntityInfo.MaxHp);
				break;
			case CharAttribute.Stamina:
				text.text = string.Format("{0} / {1}", args.Amount, GameManager.Instance.player.Entity.EntityInfo.MaxStamina);
				break;
			case CharAttribute.Food:
				text.text = string.Format("{0} / {1}", args.Amount, GameManager.Instance.player.Entity.EntityInfo.MaxHunger);
				break;
			case CharAttribute.Water:
				text.text = string.Format("{0} / {1}", args.Amount, GameManager.Instance.player.Entity.EntityInfo.MaxThirst);
				break;
			case CharAttribute.Defense:
			case CharAttribute.Cold:
			case CharAttribute.Heat:
				text.text = args.Amount.ToString();
				break;
			case CharAttribute.HealedHP:
			// Attack is refreshed by OnChangeAttack, not here.
			case CharAttribute.Attack:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Ignores args and rereads the main hand, giving the same result as the Attack branch in
	/// Start.
	/// </summary>
	private void OnChangeAttack(object sender, EventArgs args)
	{
		if (attribute == CharAttribute.Attack)
		{
			if (MenuManager.Instance.hands.MainHand && (MenuManager.Instance.hands.MainHand.Item as Weapon) is Item item && item is Weapon)
				text.text = (item as Weapon).damage.ToString();
			else
				text.text = "0 - 0";
		}
	}
}
