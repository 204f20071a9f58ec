/*
 * Holds a list of rectangles relative to the object's position and tests world points, chunk cells
 * or the camera view against them. When the attached entity faces left (after its inverted flag is
 * applied), each rectangle is mirrored across the object's x. The first matching rectangle ends
 * the search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;


[Serializable]
public class CharacterBounds : MonoBehaviour
{
	private EntityManager.Entity entity;
	public EntityManager.Entity Entity => entity;

	public List<BoundRect> bounds = new List<BoundRect>();
	private void Start()
	{
		entity = GetComponent<EntityManager.Entity>();
	}

	public bool IsInsideBounds(Vector2 worldPoint)
	{
		for (int i = 0; i < bounds.Count; i++)
		{ 
			BoundRect bound = bounds[i];
			// Mirroring only applies while the entity exists and is enabled; otherwise the
			// rectangles are used as authored.
			if (entity != null && entity.enabled)
			{
				if (entity.LastFacedDirection * (entity.invertedDirection ? -1 : 1) == -1)
				{
					// Example: origin.x 1 with width 2 covers [1, 3]. Mirrored, origin.x becomes
					// -1 - 2 = -3, covering [-3, -1].
					bound.origin.x *= -1;
					bound.origin.x -= bound.width;
				}
			}
			bound.origin.x += transform.position.x;
			bound.origin.y += transform.position.y;
			bool isInside = true;
			// The point is treated as the lower-left corner of a 0.5-sized cell, so it still
			// matches when it lies up to 0.5 left of or below the rectangle.
			if (worldPoint.x > bound.origin.x + bound.width || worldPoint.x+0.5f < bound.origin.x || worldPoint.y > bound.origin.y + bound.height || worldPoint.y+0.5f < bound.origin.y)
			{
				isInside = false;
			}

			if (isInside)
			{
				return true;
			}
		}

		return false;
	}

	public bool IsInsideBounds(Chunk chunk,int x, int y)
	{
		// Cell (x, y) maps to the chunk's world position plus 0.5 per cell.
		Vector2 worldPoint = new Vector2(chunk.transform.position.x + (x * 0.5f),chunk.transform.position.y + (y * 0.5f));
		for (int i = 0; i < bounds.Count; i++)
		{ 
			BoundRect bound = bounds[i];
			if (entity != null && entity.enabled)
			{
				if (entity.LastFacedDirection * (entity.invertedDirection ? -1 : 1) == -1)
				{
					bound.origin.x *= -1;
					bound.origin.x -= bound.width;
				}
			}
			bound.origin.x += transform.position.x;
			bound.origin.y += transform.position.y;
			bool isInside = true;
			if (worldPoint.x > bound.origin.x + bound.width || worldPoint.x+0.5f < bound.origin.x || worldPoint.y > bound.origin.y + bound.height || worldPoint.y+0.5f < bound.origin.y)
			{
				isInside = false;
			}

			if (isInside)
			{
				return true;
			}
		}

		return false;
	}
	
	public bool IsVisible(float extraSize = 10)
	{
		Vector3 botLeft = Utils.CamMain.ViewportToWorldPoint(new Vector3(0, 0));
		Vector3 topRight = Utils.CamMain.ViewportToWorldPoint(new Vector3(1, 1));
		for (int i = 0; i < bounds.Count; i++)
		{
			BoundRect bound = bounds[i];
			if (entity != null)
			{
				// Unlike the other tests, this one mirrors even when the entity is disabled, and
				// it mirrors by negating width rather than shifting the origin.
				if (entity.LastFacedDirection * (entity.invertedDirection ? -1 : 1) == -1)
				{
					bound.origin.x *= -1;
					bound.width *= -1;
				}
			}
			bound.origin.x += transform.position.x;
			bound.origin.y += transform.position.y;
			// The overlap test expands the viewport by extraSize world units on every side.
			if (topRight.x + extraSize >= bound.origin.x && botLeft.x - extraSize <= bound.origin.x + bound.width && topRight.y + extraSize >= bound.origin.y && botLeft.y - extraSize <= bound.origin.y + bound.height)
			{
				return true;
			}
		}
		return false;
	}
}
