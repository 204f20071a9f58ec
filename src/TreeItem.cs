/*
 * A tree wrapping a WorldItem that reacts to damage, death and fire. Each hit raises Chop and
 * notifies the landing. Death, unless burning, raises TreeFalling, removes the WorldItem and lets
 * physics topple the tree until DoDestroy spawns dust and pickups and destroys the object. SetFire
 * instead spreads fire prefabs, swaps the item, fades the materials and destroys the object once
 * the flames die. A hard enough collision stops running coroutines and jumps straight to
 * DoDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreeItem : MonoBehaviour, IFlammable
{
	public event EventHandler Chop;

	public event EventHandler TreeFalling;

	public event EventHandler Burn;

	public WorldItem worldItem;
	[SerializeField]
	private int growthStage;
	public int GrowthStage
	{
		get { return growthStage; }
	}

	public bool generatePickup = true;

	[HideInInspector]
	public List<Vector3> dustSpawnPositions = new List<Vector3>();
	/// <summary>
	/// Offsets for pickups, used in turn; it must hold at least one entry whenever a drop yields a
	/// quantity, since index 0 is read first.
	/// </summary>
	[HideInInspector]
	public List<Vector3> dropSpawnPositions = new List<Vector3>();
	/// <summary>
	/// Small and big fire offsets are added to the world position unrotated, unlike the dust and
	/// drop offsets.
	/// </summary>
	[HideInInspector]
	public List<Vector3> smallFireSpawnPositions = new List<Vector3>();
	[HideInInspector]
	public List<Vector3> bigFireSpawnPositions = new List<Vector3>();
	public GameObject dustPrefab;
	public GameObject smallFirePrefab;
	public GameObject bigFirePrefab;
	public SFX fallingSound;
	public SFX hitGroundSound;
	public SFX fireSound;
	private SFX fireInstance;

	private Rigidbody2D rb;
	/// <summary>
	/// Latches on the first hard impact so collisions start DoDestroy only once.
	/// </summary>
	private bool collided;
	/// <summary>
	/// Set by SetFire; once true, OnDeath no longer starts the fall.
	/// </summary>
	private bool burning;
	public bool Burning
	{
		get { return burning; }
	}

	private void Start()
	{
		rb = GetComponent<Rigidbody2D>();

		worldItem.ItemDamage += OnDamage;
		worldItem.ItemDeath += OnDeath;
	}

	public void ChopTree()
	{
		Chop?.Invoke(this, EventArgs.Empty);

		if (worldItem.IsLandable)
		{
			worldItem.landing.OnChanged("Chop");
		}
	}

	public void OnBurn()
	{
		Burn?.Invoke(this, EventArgs.Empty);

		if (worldItem.IsLandable)
		{
			worldItem.landing.OnChanged("Burn");
		}
	}

	public void OnTreeFalling()
	{
		TreeFalling?.Invoke(this, EventArgs.Empty);
	}

	public void OnDamage(object sender, DamageEventArgs args)
	{
		ChopTree();
	}

	public void OnDeath(object sender, DeathEventArgs args)
	{
		if (!burning)
		{
			OnTreeFalling();

			worldItem.Remove(false, false, true);
			// A negative DamageSide tilts the tree by +0.75 degrees, any other value by -0.75
			// degrees.
			StartCoroutine(DownTree(args.DamageSide));
		}
	}

	public void SetFire()
	{
		burning = true;

		OnBurn();
		StartCoroutine(DoSetFire());
	}

	/// <summary>
	/// With 4 small and 2 big positions, flames finish spawning after 3 seconds; the tree then
	/// burns 10 more seconds before the item changes.
	/// </summary>
	private IEnumerator DoSetFire()
	{
		List<Fire> fires = new List<Fire>();

		if (fireSound)
			fireInstance = AudioManager.Instance.SpawnAndPlay(fireSound, transform, new Vector2(0f, 2f), false);

		for (int i = 0; i < smallFireSpawnPositions.Count; i++)
		{
			GameObject fire = Instantiate(smallFirePrefab, transform.position + smallFireSpawnPositions[i], Quaternion.identity);
			fire.transform.SetParent(transform);
			fires.Add(fire.GetComponent<Fire>());

			yield return new WaitForSeconds(0.5f);
		}

		for (int i = 0; i < bigFireSpawnPositions.Count; i++)
		{
			GameObject fire = Instantiate(bigFirePrefab, transform.position + bigFireSpawnPositions[i], Quaternion.identity);
			fire.transform.SetParent(transform);
			fires.Add(fire.GetComponent<Fire>());

			yield return new WaitForSeconds(0.5f);
		}

		yield return new WaitForSeconds(10f);

		if (fireInstance)
			fireInstance.Stop();

		worldItem.ChangeItem(worldItem.misc.changeOnFire, false, false);

		Renderer rend = GetComponent<Renderer>();
		float blend = 0f;
		// Blend rises by twice the frame time, reaching 1 after about half a second; the last step
		// may pass 1.
		while (blend < 1f)
		{
			blend += Time.deltaTime * 2f;
			for (int i = 0; i < rend.materials.Length; i++)
			{
				rend.materials[i].SetFloat("_Blend", blend);
			}

			yield return null;
		}

		foreach (Fire fire in fires)
		{
			fire.StopEmission();
		}
		yield return new WaitForSeconds(5);

		Destroy(worldItem.gameObject);

		yield break;
	}

	/// <summary>
	/// Turns on physics and adds a slight tilt so gravity can topple the tree, then waits at least
	/// 3 seconds and until the spin is 0.3 degrees per second or less before DoDestroy.
	/// </summary>
	private IEnumerator DownTree(int side)
	{
		rb.simulated = true;
		transform.eulerAngles = new Vector3(0, 0, side < 0 ? 0.75f : -0.75f);

		if (fallingSound)
		{
			AudioManager.Instance.SpawnAndPlay(fallingSound, transform, new Vector2(0f, 2f), false);
		}

		yield return new WaitForSeconds(3f);
		while (Mathf.Abs(rb.angularVelocity) > 0.3f)
		{
			yield return null;
		}
		yield return null;

		StartCoroutine(DoDestroy());

		yield break;
	}

	private void OnCollisionStay2D(Collision2D col)
	{
		if (!collided)
		{
			// (growthStage + 1) / 2 is integer division: stage 0 gives a threshold of 0, stages 1
			// and 2 give 0.55, stage 3 gives 1.1.
			if (col.relativeVelocity.magnitude > 0.55f * ((growthStage + 1) / 2))
			{
				collided = true;
				// Stops DownTree so the fall path cannot start DoDestroy a second time.
				StopAllCoroutines();
				StartCoroutine(DoDestroy());
			}
		}
	}

	private IEnumerator DoDestroy()
	{
		yield return null;

		float z = transform.eulerAngles.z;
		// eulerAngles.z lies in 0 to 360, so this means tipped more than 70 degrees either way; a
		// tree still near upright raises no dust.
		if (z > 70 && z < 290)
		{
			for (int i = 0; i < dustSpawnPositions.Count; i++)
			{
				Instantiate(dustPrefab, transform.rotation * dustSpawnPositions[i] + transform.position, transform.rotation);
			}
		}

		if (generatePickup)
		{
			// j cycles through dropSpawnPositions: with 3 positions and 5 pickups they land at 0,
			// 1, 2, 0, 1.
			int j = 0;
			for (int i = 0; i < worldItem.misc.drops.Count; i++)
			{
				// GenerateDrop is called once per entry; each of its quantity pickups gets its own
				// item from ItemFactory.
				ItemQuantity drop = worldItem.misc.drops[i].GenerateDrop();
				for (int h = 0; h < drop.quantity; h++)
				{
					Pickup pickup = Instantiate(GameManager.Instance.pickup, transform.rotation * dropSpawnPositions[j] + transform.position, Quaternion.identity);
					pickup.transform.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(30, -30));
					pickup.Item = ItemFactory.CreateFromItem(worldItem.misc.drops[i].item);
					j += 1;
					if (j >= dropSpawnPositions.Count)
						j = 0;
				}

			}
		}

		if (hitGroundSound)
		{
			AudioManager.Instance.SpawnAndPlay(hitGroundSound, transform.position, false);
		}

		Destroy(worldItem.gameObject);

		yield break;
	}
}
