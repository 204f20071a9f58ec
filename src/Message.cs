/*
 * A pooled on-screen notification. Init must run first because it caches the Animator that PlayIn
 * and PlayOut use. SetText stores the main text apart from what is shown, so CompareMessage can
 * spot a repeat of the same message whatever extra text it carries. PlayIn plays the "In"
 * animation and an optional sound through AudioManager. PlayOut plays "Out" and, for every type
 * except Warning, hands the object back to the MessageManager pool for its type after RemoveTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Message : MonoBehaviour {

	public MessageType type;
	public Image icon;
	public TextMeshProUGUI messageText;
	public SFX sound;
	public float soundDelay;

	Animator anim;
	[HideInInspector]
	public float time;
	string mainText;

	public void Init(){
		anim = GetComponent<Animator>();
	}

	public string Text{
		get{
			return messageText.text;
		}
	}

	/// <summary>
	/// The label shows main and extra joined by a space, but only main is kept: "Found Iron" plus
	/// "(x3)" shows "Found Iron (x3)" and still compares as "Found Iron".
	/// </summary>
	public void SetText(string main, string extra){
		mainText = main;
		messageText.text = main + " " + extra;
	}

	/// <summary>
	/// Plain string equality against the stored main text. Before any SetText call mainText is
	/// null, so only a null argument matches.
	/// </summary>
	public bool CompareMessage(string mainText){
		if(this.mainText == mainText)
			return true;
		return false;
	}

	public void PlayIn(){
		anim.Play("In", 0);
		if(sound != null){
			SFX snd = AudioManager.Instance.Spawn(sound, Vector3.zero);
			// None comes back when the same sound was spawned within sfxSpawnDelay: it is already playing.
			if(snd == null)
				return;
			// A positive delay starts the sound that many seconds later; zero or a negative value
			// plays it at once.
			if(soundDelay > 0){
				snd.PlayDelayed(soundDelay);
			} else {
				snd.Play();	
			}
		}
	}

	public void PlayOut(){
		anim.Play("Out", 0);
		// Warning messages are never sent back to a pool from here.
		if(type != MessageType.Warning)
			StartCoroutine(Remove());
	}

	/// <summary>
	/// Waits RemoveTime so the Out animation can finish, then assigns itself to the pool setter for
	/// its type. Warning and None have no case, so for them nothing happens.
	/// </summary>
	IEnumerator Remove(){
		yield return new WaitForSeconds(RemoveTime);
		switch(type){
			case MessageType.Objective: MessageManager.Instance.MessagePool = this; break;
			case MessageType.QuestStarted: MessageManager.Instance.QuestStartedPool = this; break;
			case MessageType.QuestUpdated: MessageManager.Instance.QuestUpdatedPool = this; break;
			case MessageType.QuestCompleted: MessageManager.Instance.QuestCompletedPool = this; break;
			case MessageType.Technology: MessageManager.Instance.TechnologyPool = this; break;
			case MessageType.Place: MessageManager.Instance.PlacePool = this; break;
			case MessageType.CityFounded: MessageManager.Instance.CityFoundedPool = this; break;
		}
	}

	/// <summary>
	/// Place waits 1.15 seconds; every other type, including the fallback, waits 0.5 seconds.
	/// </summary>
	public float RemoveTime{
		get{
			switch(type){
				case MessageType.Objective: return 0.5f;
				case MessageType.QuestStarted: return 0.5f;
				case MessageType.QuestUpdated: return 0.5f;
				case MessageType.QuestCompleted: return 0.5f;
				case MessageType.Technology: return 0.5f;
				case MessageType.Place: return 1.15f;
				case MessageType.CityFounded: return 0.5f;
			}
			return 0.5f;
		}
	}

	public enum MessageType{
		Objective, Warning, QuestStarted, QuestUpdated, QuestCompleted, Technology, Place, None, CityFounded
	}
}
