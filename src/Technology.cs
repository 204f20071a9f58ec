/*
 * Asset holding one technology's id, name, age and two icons.
 */
using UnityEngine;

public class Technology : ScriptableObject
{
	public int id;
	public string techName;

	public Age age;

	public Sprite icon;
	public Sprite disabledIcon;
}
