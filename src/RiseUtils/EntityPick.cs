/*
 * Base class for entity buttons: it stores an EntityData, shows its icon, sets the tooltip key to
 * the entity name plus " Name", and leaves PickEntity to subclasses.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	public abstract class EntityPick : MonoBehaviour {
		public TooltipCaller tooltip;
		public Image icon;
		private EntityManager.EntityData entity;

		public EntityManager.EntityData Entity { get { return entity; } }

		public void SetEntity(ushort id) {
			SetEntity(EntityManager.EntityDatabase.Instance.entities[id]);
		}

		public void SetEntity(EntityManager.EntityData entity) {
			this.entity = entity;
			icon.sprite = entity.icon;
			tooltip.langCode = entity.entityName + " Name";
		}

		public abstract void PickEntity();
	}
}
