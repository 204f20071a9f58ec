/*
 * Shows a short list of item pickup entries that stack upward, merging repeated pickups of the
 * same item into one entry. New entries appear at once while there is room; otherwise they wait in
 * a queue. Update eases entries into place and expires them after timeOnLog seconds. After any
 * removal it waits one second before showing the next queued entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupLogManager : MonoBehaviour {
	public int maxVisibleLogs;
	public float timeOnLog;
	public float transitionSpeed;

	public PickupLog logPrefab;

	private List<PickupLog> logs;
	private Queue<PickupLog> logsWaiting;
	private List<PickupLog> toRemove;

	private Stack<PickupLog> logPool;

	private float delayForWaiting;

	void Start() {
		logs = new List<PickupLog>();
		logsWaiting = new Queue<PickupLog>();
		toRemove = new List<PickupLog>();
		logPool = new Stack<PickupLog>();
	}

	public void AddLog(Item item, int quantity) {
		// Merging into a visible entry, which also restarts its timer, happens only when nothing
		// is waiting. Otherwise a pickup merges into a waiting entry with the same item id, or
		// else becomes a new entry.
		if (logsWaiting.Count == 0) {
			for (int i = 0; i < logs.Count; i++) {
				if (logs[i].item.id == item.id) {
					logs[i].AddQuantity(quantity);
					logs[i].time = Time.time + timeOnLog;
					return;
				}
			}
		}

		foreach (PickupLog log in logsWaiting) {
			if (log.item.id == item.id) {
				log.AddQuantity(quantity);
				return;
			}
		}

		PickupLog l = LogPool;
		l.SetItem(item, quantity);

		if (logs.Count >= maxVisibleLogs) {
			logsWaiting.Enqueue(l);
		} else {
			AddToLogList(l);
		}
	}

	private void AddToLogList(PickupLog log) {
		logs.Add(log);
		log.time = Time.time + timeOnLog;
		SetLogPosition(log);
		log.PlayIn();
	}

	private void SetLogPosition(PickupLog log) {
		log.transform.SetParent(transform, false);
		// Slots go upward: index 0 sits at y 0, index 1 one entry height above it, and so on.
		log.transform.localPosition = new Vector3(0f, (log.transform as RectTransform).sizeDelta.y * logs.IndexOf(log));
	}

	// Update is called once per frame
	void Update () {
		for (int i = 0; i < logs.Count; i++) {
			Vector3 previousPosition = logs[i].transform.localPosition;

			previousPosition.y = Mathf.Lerp(previousPosition.y, (logs[i].transform as RectTransform).sizeDelta.y * i, Time.deltaTime * transitionSpeed);

			logs[i].transform.localPosition = previousPosition;

			if (Time.time > logs[i].time) {
				toRemove.Add(logs[i]);
			}
		}

		for (int i = 0; i < toRemove.Count; i++) {
			logs.Remove(toRemove[i]);
			toRemove[i].PlayOut();

			// If several entries are removed in one frame, the delay still ends one second after
			// this frame.
			delayForWaiting = Time.time + 1f;
		}

		toRemove.Clear();

		// The break limits this to one queued entry per frame.
		while (logsWaiting.Count > 0 && logs.Count < maxVisibleLogs && Time.time > delayForWaiting) {
			AddToLogList(logsWaiting.Dequeue());
			break;
		}
	}

	public PickupLog LogPool {
		get {
			if (logPool.Count == 0) {
				PickupLog m = Instantiate(logPrefab);
				m.Init();
				return m;
			}
			return logPool.Pop();
		}

		set {
			value.transform.SetParent(null, false);
			value.transform.position = Vector3.zero;
			logPool.Push(value);
		}
	}


	private static PickupLogManager instance;

	public static PickupLogManager Instance {
		get {
			return instance;
		}
	}

	void Awake() {
		instance = this;
	}

	public void OnDestroy() {
		instance = null;
	}

}
