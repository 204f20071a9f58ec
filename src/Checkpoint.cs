/*
 * Marks a checkpoint that carries an event action group and converts its position to and from
 * 0.5-unit grid cells. The setter adds root, but the getter does not subtract it.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    [HideInInspector]
    public string ID;
    public EventActionGroup actions;
    
    public Vector2i PlanetPosition {
        get {
            return new Vector2i(Mathf.FloorToInt(transform.position.x / 0.5f), Mathf.FloorToInt(transform.position.y / 0.5f));
        }
        set {
            transform.position = new Vector2((value.x + root.x) * 0.5f, (value.y + root.y) * 0.5f);
        }
    }
    [HideInInspector]
    public Vector2i root;
    [HideInInspector]
    public bool reset;
}
