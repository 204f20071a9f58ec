/*
 * Base for 2D trigger volumes that run actions when activationCondition holds. Size and Position
 * use doubled units: setting Size to 4 gives a collider of 2, and Position is the transform
 * shifted back by half of actions.root. The collider stays off from Awake until Start, so no
 * trigger messages arrive before then.
 */
using UnityEngine;

public abstract class Trigger : MonoBehaviour
{
	public BoxCollider2D col;
	public bool onlyPlayer;
	public ConditionGroup activationCondition;
	public EventActionGroup actions;

	public const string l_isPlayer = "isPlayer";

	public Vector2 Size
	{
		get { return col.size / 0.5f; }
		set { col.size = value * 0.5f; }
	}

	public Vector2 Position
	{
		get { return new Vector2(transform.position.x - actions.root.x * 0.5f, transform.position.y - actions.root.y * 0.5f); }
		set { transform.position = value + actions.root * 0.5f; }
	}

	private void Awake()
	{
		col.enabled = false;
	}

	private void Start()
	{
		col.enabled = true;
	}
}
