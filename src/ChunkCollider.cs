/*
 * Places a pooled 2D collider over terrain cells in world units of half-unit cells, either as a
 * flat horizontal run, a single cell or a thin strip rotated along a 45-degree diagonal. Each
 * shape setter overwrites the transform, so one instance can be reshaped on reuse. The flat and
 * diagonal setters cast colliderRef to BoxCollider2D and assume that cast succeeds. Enable and
 * Disable toggle physics simulation, and IsPlatform moves the object between the "Down
 * Passthrough" and "Terrain" layers.
 */
using UnityEngine;

public class ChunkCollider : MonoBehaviour
{
	public Collider2D colliderRef;

	public Rigidbody2D rb;

	public bool isSingleBlock;

	private bool isPlatform;

	/// <summary>
	/// The layer is touched only when the flag actually changes.
	/// </summary>
	public bool IsPlatform
	{
		get
		{
			return this.isPlatform;
		}
		set
		{
			if (this.isPlatform != value)
			{
				if (value)
				{
					if (LayerMask.LayerToName(base.gameObject.layer) != "Down Passthrough")
					{
						base.gameObject.layer = LayerMask.NameToLayer("Down Passthrough");
					}
				}
				else if (LayerMask.LayerToName(base.gameObject.layer) != "Terrain")
				{
					base.gameObject.layer = LayerMask.NameToLayer("Terrain");
				}
			}
			this.isPlatform = value;
		}
	}

	/// <summary>
	/// Toggling simulated takes the body and its colliders out of physics without deactivating the
	/// object.
	/// </summary>
	public void Enable()
	{
		this.rb.simulated = true;
	}

	public void Disable()
	{
		this.rb.simulated = false;
	}

	/// <summary>
	/// Size is clamped to 1..32 cells; size 4 with extra 0.1 gives a 2 by 0.6 box offset by (1,
	/// 0.3), so its bottom-left corner sits at position. Rotation is reset because the diagonal
	/// setters leave one.
	/// </summary>
	public void SetNormal(Vector2 position, int size, float extra)
	{
		base.transform.position = position;
		base.transform.localEulerAngles = Vector3.zero;
		size = Mathf.Clamp(size, 1, 32);
		float width = 0.5f * (float)size;
		float height = 0.5f + extra;
		BoxCollider2D boxCollider2D = this.colliderRef as BoxCollider2D;
		boxCollider2D.size = new Vector2(width, height);
		boxCollider2D.offset = new Vector2(width / 2f, height / 2f);
	}

	/// <summary>
	/// Only moves the object, keeping the current shape and rotation.
	/// </summary>
	public void SetSingle(Vector2 position)
	{
		base.transform.position = position;
	}

	/// <summary>
	/// The strip is sqrt(0.5), about 0.707, long, the diagonal of a half-unit cell, and a quarter
	/// of that thick. The offset puts one end on the pivot, so each direction moves the pivot to a
	/// cell corner and rotates from there. Extra raises only NW and NE.
	/// </summary>
	public void SetDiagonal(Vector2 position, ChunkCollider.DiagonalDirection direction, float extra)
	{
		BoxCollider2D boxCollider2D = this.colliderRef as BoxCollider2D;
		float length = Mathf.Sqrt(0.5f);
		boxCollider2D.size = new Vector2(length / 4f, length);
		boxCollider2D.offset = new Vector2(length / 8f, length / 2f);
		switch (direction)
		{
		case ChunkCollider.DiagonalDirection.NW:
			base.transform.position = new Vector3(position.x, position.y + extra);
			base.transform.localEulerAngles = new Vector3(0f, 0f, -45f);
			return;
		case ChunkCollider.DiagonalDirection.NE:
			base.transform.position = new Vector3(position.x, position.y + 0.5f + extra);
			base.transform.localEulerAngles = new Vector3(0f, 0f, -135f);
			return;
		case ChunkCollider.DiagonalDirection.SW:
			base.transform.position = new Vector3(position.x + 0.5f, position.y);
			base.transform.localEulerAngles = new Vector3(0f, 0f, 45f);
			return;
		case ChunkCollider.DiagonalDirection.SE:
			base.transform.position = new Vector3(position.x + 0.5f, position.y + 0.5f);
			base.transform.localEulerAngles = new Vector3(0f, 0f, 135f);
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Same scheme with length 1.41, about a full-unit diagonal, and an eighth of it thick.
	/// </summary>
	public void SetDoubleDiagonal(Vector2 position, ChunkCollider.DiagonalDirection direction, float extra)
	{
		BoxCollider2D boxCollider2D = this.colliderRef as BoxCollider2D;
		boxCollider2D.gameObject.name = "teste col";
		float length = 1.41f;
		boxCollider2D.size = new Vector2(length / 8f, length);
		boxCollider2D.offset = new Vector2(length / 16f, length / 2f);
		switch (direction)
		{
		case ChunkCollider.DiagonalDirection.NW:
			base.transform.position = new Vector3(position.x, position.y + extra);
			base.transform.localEulerAngles = new Vector3(0f, 0f, -45f);
			return;
		case ChunkCollider.DiagonalDirection.NE:
			base.transform.position = new Vector3(position.x - 0.5f, position.y + 1f + extra);
			base.transform.localEulerAngles = new Vector3(0f, 0f, -135f);
			return;
		case ChunkCollider.DiagonalDirection.SW:
			base.transform.position = new Vector3(position.x + 0.5f, position.y);
			base.transform.localEulerAngles = new Vector3(0f, 0f, 45f);
			return;
		case ChunkCollider.DiagonalDirection.SE:
			base.transform.position = new Vector3(position.x + 0.5f, position.y + 0.5f);
			base.transform.localEulerAngles = new Vector3(0f, 0f, 135f);
			return;
		default:
			return;
		}
	}

	public enum DiagonalDirection
	{
		NW,
		NE,
		SW,
		SE
	}
}
