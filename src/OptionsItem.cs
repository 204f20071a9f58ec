/*
 * The base for one options control; each registers itself with its Options on Start, which then
 * fills its choices and value.
 */
using UnityEngine;

public abstract class OptionsItem : MonoBehaviour {

	public Options optionsReference;
	public string id;

	public abstract string GetValue();
	public abstract void SetValue(string text, string value);
	public abstract void SetOptions(string[] options, string[] values);
	public abstract void Enable();
	public abstract void Disable();

	void Start(){
		optionsReference.AddOption(this);
	}
}
