/*
 * A status effect asset pairing its id with an icon.
 */
using UnityEngine;

public class StatusEffect : ScriptableObject {
    public StatusEffectID id;
    public Sprite icon;
}
