/*
 * On start, subscribes to the sibling Entity's Death event. On death it rolls every drop in the
 * entity's data and spawns one pickup per unit of the rolled quantity, scattered around the
 * entity's targetable position.
 */
using UnityEngine;

namespace EntityManager
{
	public class EntityDropper : MonoBehaviour
	{
		private Entity entity;

		private void Start()
		{
			// Requires an Entity on the same GameObject, or the subscription below throws.
			entity = GetComponent<Entity>();

			entity.Death += DropItems;
		}

		private void DropItems(object sender, DamageInfoEventArgs args)
		{
			for (int i = 0; i < entity.entityData.drops.Count; i++)
			{

				ItemQuantity itemQuantity = entity.entityData.drops[i].GenerateDrop();
				if (itemQuantity.quantity > 0)
				{
					for (int j = 0; j < itemQuantity.quantity; j++)
					{
						// Offset is ±0.4 horizontally and −0.2 to +0.4 vertically, so pickups lean
						// upward.
						Pickup pickup = Instantiate(GameManager.Instance.pickup, new Vector3(entity.TargetablePosition.x + Random.Range(-0.4f, 0.4f), entity.TargetablePosition.y + Random.Range(-0.2f, 0.4f), 0), Quaternion.identity);
						pickup.transform.eulerAngles = new Vector3(0, 0, Random.Range(30, -30));
						pickup.Item = itemQuantity.item;
					}
				}
			}
		}
	}
}
