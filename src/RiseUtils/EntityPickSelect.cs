/*
 * Picking passes the stored entity to the Select method of the SelectEntity singleton.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	public class EntityPickSelect : EntityPick {
		public override void PickEntity() {
			SelectEntity.Instance.Select(Entity);
		}
	}
}
