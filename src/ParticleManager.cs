/*
 * Reuses particle objects per prefab. Spawn takes a parked instance from the prefab's queue or
 * instantiates a new one, and Despawn parks an instance under this manager in the queue for the
 * prefab it came from. Each instance remembers its prefab, which is the key that links the two.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleManager : MonoBehaviour {
	private Dictionary<Particle, Queue<Particle>> pool = new Dictionary<Particle, Queue<Particle>>();

	private static ParticleManager instance;

	void Awake() {
		instance = this;
	}

	//World position spawn
	public Particle Spawn(Particle prefab, Vector3 worldPosition) {
		Particle instance;
		Queue<Particle> queue;
		if (pool.TryGetValue(prefab, out queue) && queue.Count > 0) {
			instance = queue.Dequeue();
		} else {
			instance = Instantiate(prefab);
			// Recorded so that Despawn can find the right queue later.
			instance.prefab = prefab;
		}
		// Only x and y are taken from the argument; the instance keeps its own z.
		instance.transform.position = new Vector3(worldPosition.x, worldPosition.y, instance.transform.position.z);
		return instance;
	}

	//Parent transform spawn
	public Particle Spawn(Particle prefab, Transform parent) {
		return Spawn(prefab, parent, Vector2.zero);
	}

	//Parent transform spawn with offset
	public Particle Spawn(Particle prefab, Transform parent, Vector2 offset) {
		Particle instance;
		Queue<Particle> queue;
		if (pool.TryGetValue(prefab, out queue) && queue.Count > 0) {
			instance = queue.Dequeue();
		} else {
			instance = Instantiate(prefab);
			instance.prefab = prefab;
		}
		instance.transform.SetParent(parent);
		instance.transform.localPosition = new Vector3(offset.x, offset.y, instance.transform.localPosition.z);
		return instance;
	}

	public void Despawn(Particle instance) {
		instance.transform.SetParent(transform);
		instance.transform.localPosition = new Vector3(0, 0, instance.transform.localPosition.z);
		Queue<Particle> queue;
		// Queues are created lazily, the first time an instance of a given prefab is despawned.
		if (pool.TryGetValue(instance.prefab, out queue)) {
			queue.Enqueue(instance);
		} else {
			queue = new Queue<Particle>();
			queue.Enqueue(instance);
			pool.Add(instance.prefab, queue);
		}
	}

	/// <summary>
	/// Lets callers check that a manager has woken before they use Instance.
	/// </summary>
	public static bool isActive {
		get { return instance != null; }
	}

	public static ParticleManager Instance {
		get {
			return instance;
		}
	}
}
