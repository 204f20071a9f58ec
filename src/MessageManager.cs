/*
 * Shows timed on-screen notifications in a stacked list, plus a separate single warning banner.
 * Public Add methods fill a pooled Message instance, drop duplicates by text and put it in a
 * queue. Update moves queued messages into the visible list by per-type rules, eases each toward
 * its slot, and plays out those whose deadline has passed. Plain Objective messages may share the
 * screen up to maxVisibleMessages, while every other queued type waits until the list is empty.
 * Each type draws instances from its own prefab-backed stack through the pool properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MessageManager : MonoBehaviour {
	/// <summary>
	/// Cap on how many Objective messages can be visible at once; other types are only ever shown
	/// alone, so this limit does not affect them.
	/// </summary>
	public int maxVisibleMessages;

	/// <summary>
	/// minTime, extraTimePerMessage and extraTimePerLetter combine only for Objective messages; the
	/// other durations below are flat per type, in seconds added to Time.time.
	/// </summary>
	public float minTime;
	public float questTime;
	public float questUpdatedTime;
	public float placeTime;
	public float technologyTime;
	public float cityFoundedTime;
	public float extraTimePerLetter;
	public float extraTimePerMessage;
	/// <summary>
	/// Multiplier on Time.deltaTime for the per-frame Lerp toward each message's slot; higher
	/// values move messages into place faster.
	/// </summary>
	public float transitionSpeed;

	/// <summary>
	/// Single reusable banner for warnings; it is never queued or pooled, and each new warning
	/// overwrites its text.
	/// </summary>
	public Message warningMessage;
	public Message messagePrefab;
	public Message questStartedPrefab;
	public Message questUpdatedPrefab;
	public Message questCompletedPrefab;
	public Message technologyPrefab;
	public Message placePrefab;
	public Message cityFoundedPrefab;

	/// <summary>
	/// messages holds what is on screen in slot order, and messagesWaiting holds filled instances
	/// not yet shown, in arrival order. toRemove is scratch space reused by Update so that messages
	/// is not changed while it is being iterated.
	/// </summary>
	private List<Message> messages;
	private Queue<Message> messagesWaiting;
	private List<Message> toRemove;

	/// <summary>
	/// One stack per prefab, so a popped instance already has the right look; see the matching
	/// properties below.
	/// </summary>
	private Stack<Message> messagePool;
	private Stack<Message> questStartedPool;
	private Stack<Message> questUpdatedPool;
	private Stack<Message> questCompletedPool;
	private Stack<Message> technologyPool;
	private Stack<Message> placePool;
	private Stack<Message> cityFoundedPool;

	/// <summary>
	/// Type of the most recently shown message; None means the list is empty, which lets Objective
	/// messages start a new group.
	/// </summary>
	private Message.MessageType currentType = Message.MessageType.None;

	/// <summary>
	/// Time.time before which no waiting message may be shown, so a new one does not appear while a
	/// removed one is still playing out.
	/// </summary>
	private float lastRemovedTimer;

	/// <summary>
	/// Handle to the running hide timer, so a new warning can cancel the old one.
	/// </summary>
	IEnumerator warningCoroutine;



	// Use this for initialization
	void Start () {
		// The collections are created here rather than in field initializers, so Add calls must
		// come after Start has run.
		messages = new List<Message>();
		messagesWaiting = new Queue<Message>();
		toRemove = new List<Message>();
		messagePool = new Stack<Message>();
		questStartedPool = new Stack<Message>();
		questUpdatedPool = new Stack<Message>();
		questCompletedPool = new Stack<Message>();
		technologyPool = new Stack<Message>();
		placePool = new Stack<Message>();
		cityFoundedPool = new Stack<Message>();

		// Fills the plain message stack with three instances ahead of time through the MessagePool
		// setter, which detaches and resets each one before pushing it.
		for (int i = 0; i < 3; i++) {
			Message message = Instantiate(messagePrefab);
			message.Init();
			MessagePool = message;
		}

		// The banner is optional; Init is skipped when no object is assigned.
		if (warningMessage) {
			warningMessage.Init();
		}
	}

	/// <summary>
	/// Technology and city messages skip the duplicate check that the other types perform, so
	/// identical ones can be queued twice.
	/// </summary>
	public void AddTechnologyMessage(Technology technology) {
		Message message = TechnologyPool;
		// The title comes from the localized technology name, the extra line is left empty, and
		// the icon is taken from the technology.
		message.SetText(LanguageManager.Instance.GetTechnologyName(technology), string.Empty);
		message.icon.sprite = technology.icon;
		messagesWaiting.Enqueue(message);
	}

	public void AddCityFoundedMessage(string cityName) {
		Message message = CityFoundedPool;
		message.SetText(cityName, "");
		messagesWaiting.Enqueue(message);
	}

	public void AddLangPlaceMessage(string langCode) {
		AddPlaceMessage(LanguageManager.Instance.GetString(langCode));
	}

	public void AddLangPlaceMessage(string langCode, string extra) {
		AddPlaceMessage(LanguageManager.Instance.GetString(langCode), extra);
	}

	public void AddPlaceMessage(string text) {
		AddPlaceMessage(text, string.Empty);
	}

	public void AddPlaceMessage(string text, string extra) {
		// A place message is dropped entirely if one with the same text is already visible or
		// waiting; unlike AddMessage, it does not refresh the visible copy.
		for (int i = 0; i < messages.Count; i++) {
			if (messages[i].CompareMessage(text)) {
				return;
			}
		}

		foreach (Message message in messagesWaiting) {
			if (message.CompareMessage(text)) {
				return;
			}
		}

		// The pooled instance is only filled and queued here; Update decides when it appears.
		Message m = PlacePool;
		m.SetText(text, extra);
		messagesWaiting.Enqueue(m);
	}

	public void AddLangQuestUpdatedMessage(string langCode) {
		AddQuestUpdatedMessage(LanguageManager.Instance.GetString(langCode));
	}

	public void AddLangQuestUpdatedMessage(string langCode, string extra) {
		AddQuestUpdatedMessage(LanguageManager.Instance.GetString(langCode), extra);
	}

	public void AddQuestUpdatedMessage(string text) {
		AddQuestUpdatedMessage(text, string.Empty);
	}

	/// <summary>
	/// Same duplicate rule as AddPlaceMessage, applied to quest-updated messages.
	/// </summary>
	public void AddQuestUpdatedMessage(string text, string extra) {

		for (int i = 0; i < messages.Count; i++) {
			if (messages[i].CompareMessage(text)) {
				return;
			}
		}

		foreach (Message message in messagesWaiting) {
			if (message.CompareMessage(text)) {
				return;
			}
		}

		Message m = QuestUpdatedPool;
		m.SetText(text, extra);
		messagesWaiting.Enqueue(m);
	}

	public void AddLangQuestStartedMessage(string langCode) {
		AddQuestStartedMessage(LanguageManager.Instance.GetString(langCode));
	}

	public void AddLangQuestStartedMessage(string langCode, string extra) {
		AddQuestStartedMessage(LanguageManager.Instance.GetString(langCode), extra);
	}

	public void AddQuestStartedMessage(string text) {
		AddQuestStartedMessage(text, string.Empty);
	}

	public void AddQuestStartedMessage(string text, string extra) {

		for (int i = 0; i < messages.Count; i++) {
			if (messages[i].CompareMessage(text)) {
				return;
			}
		}

		foreach (Message message in messagesWaiting) {
			if (message.CompareMessage(text)) {
				return;
			}
		}

		Message m = QuestStartedPool;
		m.SetText(text, extra);
		messagesWaiting.Enqueue(m);
	}

	public void AddLangQuestCompletedMessage(string langCode) {
		AddQuestCompletedMessage(LanguageManager.Instance.GetString(langCode));
	}

	public void AddLangQuestCompletedMessage(string langCode, string extra) {
		AddQuestCompletedMessage(LanguageManager.Instance.GetString(langCode), extra);
	}

	public void AddQuestCompletedMessage(string text) {
		AddQuestCompletedMessage(text, string.Empty);
	}

	public void AddQuestCompletedMessage(string text, string extra) {

		for (int i = 0; i < messages.Count; i++) {
			if (messages[i].CompareMessage(text)) {
				return;
			}
		}

		foreach (Message message in messagesWaiting) {
			if (message.CompareMessage(text)) {
				return;
			}
		}

		Message m = QuestCompletedPool;
		m.SetText(text, extra);
		messagesWaiting.Enqueue(m);
	}

	public void AddLangWarningMessage(string langCode) {
		AddWarningMessage(LanguageManager.Instance.GetString(langCode));
	}

	public void AddLangWarningMessage(string langCode, params string[] codes) {
		string text = LanguageManager.Instance.GetString(langCode);
		// Replaces the numbered placeholders #1, #2 and so on, in order, with the localized string
		// for the matching entry in codes, and stops at the first number not found in the text.
		// For the text "Need #1 and #2" with codes {a, b}, #1 becomes the localization of a and #2
		// the localization of b.
		for (int i = 1; text.Contains("#" + i); i++) {
			text = text.Replace("#" + i, LanguageManager.Instance.GetString(codes[i - 1]));
		}

		AddWarningMessage(text);
	}

	public void AddWarningMessage(string text) {
		AddWarningMessage(text, string.Empty);
	}

	/// <summary>
	/// Warnings bypass the queue and appear at once on the banner.
	/// </summary>
	public void AddWarningMessage(string text, string extra) {
		warningMessage.SetText(text, extra);
		warningMessage.PlayIn();
		// Cancelling the pending timer lets each new warning stay up for a full five seconds,
		// instead of being hidden by an earlier warning's timer.
		if (warningCoroutine != null) {
			StopCoroutine(warningCoroutine);
		}

		warningCoroutine = WarningCoroutine();
		StartCoroutine(warningCoroutine);
	}

	IEnumerator WarningCoroutine() {
		yield return new WaitForSeconds(5f);

		warningMessage.PlayOut();
	}

	public void AddMessage(string text) {
		AddMessage(text, string.Empty);
	}

	/// <summary>
	/// For plain messages, a visible duplicate gets its extra text replaced and its deadline pushed
	/// back instead of being ignored; a waiting duplicate is still ignored.
	/// </summary>
	public void AddMessage(string text, string extra) {
		for (int i = 0; i < messages.Count; i++) {
			if (messages[i].CompareMessage(text)) {
				messages[i].SetText(text, extra);
				UpdateMessageTime(messages[i]);
				return;
			}
		}

		foreach (Message message in messagesWaiting) {
			if (message.CompareMessage(text)) {
				return;
			}
		}

		Message m = MessagePool;
		m.SetText(text, extra);
		messagesWaiting.Enqueue(m);
	}

	public void AddLangMessage(string langCode) {
		AddMessage(LanguageManager.Instance.GetString(langCode), string.Empty);
	}

	public void AddLangMessage(string langCode, string extra) {
		AddMessage(LanguageManager.Instance.GetString(langCode), extra);
	}

	/// <summary>
	/// Same placeholder substitution as AddLangWarningMessage, but the result goes through the
	/// queued AddMessage path.
	/// </summary>
	public void AddLangMessage(string langCode, params string[] codes) {
		string text = LanguageManager.Instance.GetString(langCode);
		for (int i = 1; text.Contains("#" + i); i++) {
			text = text.Replace("#" + i, LanguageManager.Instance.GetString(codes[i - 1]));
		}

		AddMessage(text);
	}

	/// <summary>
	/// The order of steps matters. The deadline is computed before Add, so for Objective messages
	/// messages.Count counts only those already shown. The position is set after Add, so IndexOf
	/// finds the new last slot.
	/// </summary>
	private void AddToMessageList(Message message) {
		currentType = message.type;
		UpdateMessageTime(message);
		messages.Add(message);
		SetMessagePosition(message);
		message.PlayIn();
	}

	/// <summary>
	/// Sets the absolute Time.time at which Update will remove the message. For an Objective
	/// message with minTime 3, extraTimePerMessage 0.5, two messages already listed,
	/// extraTimePerLetter 0.05 and a 20-letter text, the deadline is now + 3 + 1 + 1, that is 5
	/// seconds away. Types not listed here keep their previous time.
	/// </summary>
	private void UpdateMessageTime(Message message) {
		switch (message.type) {
			case Message.MessageType.Objective:
				message.time = Time.time + minTime + ((float)messages.Count * extraTimePerMessage) + ((float)message.Text.Length * extraTimePerLetter);
				break;
			case Message.MessageType.QuestStarted:
			case Message.MessageType.QuestCompleted:
				message.time = Time.time + questTime;
				break;
			case Message.MessageType.QuestUpdated:
				message.time = Time.time + questUpdatedTime;
				break;
			case Message.MessageType.Place:
				message.time = Time.time + placeTime;
				break;
			case Message.MessageType.Technology:
				message.time = Time.time + technologyTime;
				break;
			case Message.MessageType.CityFounded:
				message.time = Time.time + cityFoundedTime;
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Places the new message directly at its slot, one sizeDelta height per index below the top.
	/// Objective entries start a further 40 units lower, and Update then eases them toward the slot
	/// without that offset, so they slide up into place.
	/// </summary>
	private void SetMessagePosition(Message message) {
		message.transform.SetParent(transform, false);

		if (message.type == Message.MessageType.Objective) {
			(message.transform as RectTransform).anchoredPosition = new Vector3(0f, -(message.transform as RectTransform).sizeDelta.y * messages.IndexOf(message) - 40f);
		} else {
			(message.transform as RectTransform).anchoredPosition = new Vector3(0f, -(message.transform as RectTransform).sizeDelta.y * messages.IndexOf(message));
		}
	}

	// Update is called once per frame
	void Update () {
		// Each message's y eases toward -height * index, so when an earlier message is removed the
		// rest move up smoothly.
		for (int i = 0; i < messages.Count; i++) {
			Vector3 previousPosition = messages[i].transform.localPosition;

			previousPosition.y = Mathf.Lerp(previousPosition.y, -(messages[i].transform as RectTransform).sizeDelta.y * i, Time.deltaTime * transitionSpeed);

			messages[i].transform.localPosition = previousPosition;

			if (Time.time > messages[i].time) {
				toRemove.Add(messages[i]);
			}
		}

		// Expired messages are played out but not pushed back to a pool here. lastRemovedTimer is
		// taken from the last one in the list, which delays queued messages by that message's
		// RemoveTime.
		for (int i = 0; i < toRemove.Count; i++) {
			messages.Remove(toRemove[i]);
			toRemove[i].PlayOut();

			lastRemovedTimer = Time.time + toRemove[i].RemoveTime;
		}

		toRemove.Clear();

		if (messages.Count == 0) {
			currentType = Message.MessageType.None;
		}

		// Shows queued messages in strict arrival order: when the head cannot be shown the method
		// returns, so nothing behind it jumps ahead. Objective messages join while there is room
		// and the screen holds only Objective messages or nothing. Every other type needs an empty
		// list, so it is shown alone and blocks further additions until it expires.
		while (messagesWaiting.Count > 0 && Time.time > lastRemovedTimer) {
			switch (messagesWaiting.Peek().type) {
				case Message.MessageType.Objective:
					if (messages.Count < maxVisibleMessages && (currentType == Message.MessageType.Objective || currentType == Message.MessageType.None)) {
						AddToMessageList(messagesWaiting.Dequeue());
					} else {
						return;
					}
					break;
				case Message.MessageType.QuestStarted:
					if (messages.Count == 0) {
						AddToMessageList(messagesWaiting.Dequeue());
					} else {
						return;
					}
					break;
				case Message.MessageType.QuestUpdated:
					if (messages.Count == 0) {
						AddToMessageList(messagesWaiting.Dequeue());
					} else {
						return;
					}
					break;
				case Message.MessageType.QuestCompleted:
					if (messages.Count == 0) {
						AddToMessageList(messagesWaiting.Dequeue());
					} else {
						return;
					}
					break;
				case Message.MessageType.Technology:
					if (messages.Count == 0) {
						AddToMessageList(messagesWaiting.Dequeue());
					} else {
						return;
					}
					break;
				case Message.MessageType.Place:
					if (messages.Count == 0) {
						AddToMessageList(messagesWaiting.Dequeue());
					} else {
						return;
					}
					break;
				case Message.MessageType.CityFounded:
					if (messages.Count == 0) {
						AddToMessageList(messagesWaiting.Dequeue());
					} else {
						return;
					}
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// The getter returns a stacked instance or, when the stack is empty, a newly instantiated and
	/// initialised one. The setter detaches an instance from this canvas, moves it to the origin
	/// and stores it for reuse. The other pool properties follow the same pattern with their own
	/// prefab.
	/// </summary>
	public Message MessagePool {
		get {
			if (messagePool.Count == 0) {
				Message m = Instantiate(messagePrefab);
				m.Init();
				return m;
			}
			return messagePool.Pop();
		}

		set {
			value.transform.SetParent(null, false);
			value.transform.position = Vector3.zero;
			messagePool.Push(value);
		}
	}

	public Message QuestStartedPool {
		get {
			if (questStartedPool.Count == 0) {
				Message m = Instantiate(questStartedPrefab);
				m.Init();
				return m;
			}
			return questStartedPool.Pop();
		}

		set {
			value.transform.SetParent(null, false);
			value.transform.position = Vector3.zero;
			questStartedPool.Push(value);
		}
	}

	public Message QuestUpdatedPool {
		get {
			if (questUpdatedPool.Count == 0) {
				Message m = Instantiate(questUpdatedPrefab);
				m.Init();
				return m;
			}
			return questUpdatedPool.Pop();
		}

		set {
			value.transform.SetParent(null, false);
			value.transform.position = Vector3.zero;
			questUpdatedPool.Push(value);
		}
	}

	public Message QuestCompletedPool {
		get {
			if (questCompletedPool.Count == 0) {
				Message m = Instantiate(questCompletedPrefab);
				m.Init();
				return m;
			}
			return questCompletedPool.Pop();
		}

		set {
			value.transform.SetParent(null, false);
			value.transform.position = Vector3.zero;
			questCompletedPool.Push(value);
		}
	}

	public Message TechnologyPool {
		get {
			if (technologyPool.Count == 0) {
				Message m = Instantiate(technologyPrefab);
				m.Init();
				return m;
			}
			return technologyPool.Pop();
		}

		set {
			value.transform.SetParent(null, false);
			value.transform.position = Vector3.zero;
			technologyPool.Push(value);
		}
	}

	public Message PlacePool {
		get {
			if (placePool.Count == 0) {
				Message m = Instantiate(placePrefab);
				m.Init();
				return m;
			}
			return placePool.Pop();
		}

		set {
			value.transform.SetParent(null, false);
			value.transform.position = Vector3.zero;
			placePool.Push(value);
		}
	}

	public Message CityFoundedPool {
		get {
			if (cityFoundedPool.Count == 0) {
				Message m = Instantiate(cityFoundedPrefab);
				m.Init();
				return m;
			}
			return cityFoundedPool.Pop();
		}

		set {
			value.transform.SetParent(null, false);
			value.transform.position = Vector3.zero;
			cityFoundedPool.Push(value);
		}
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Instance is null before this object wakes and
	/// after it is destroyed.
	/// </summary>
	private static MessageManager instance;

	public static MessageManager Instance {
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
