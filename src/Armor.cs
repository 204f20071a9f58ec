/*
 * Armor item carrying defense, armor kind, skin names, a hair-hiding flag and heat and cold
 * resistances. Copy makes a new Armor, and CopyValues sets these fields after the base item's
 * fields.
 */
using UnityEngine;

[System.Serializable]
public class Armor : Item
{
    public int defense;
    public ArmorType armorType;
    public string skin;
    public string skinBack;
    public string skinBack2;
    public bool removeHair;
    public int heatRes;
    public int coldRes;

    /// <summary>
    /// Assignments to Category are ignored, so armor always reports Armor.
    /// </summary>
    public override Category Category { get => Category.Armor; set { } }

    public override Item Copy()
    {
        Item item = CreateInstance<Armor>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        base.CopyValues(item);
        (item as Armor).defense = defense;
        (item as Armor).armorType = armorType;
        (item as Armor).skin = skin;
        (item as Armor).skinBack = skinBack;
        (item as Armor).skinBack2 = skinBack2;
        (item as Armor).removeHair = removeHair;
        (item as Armor).heatRes = heatRes;
        (item as Armor).coldRes = coldRes;
    }
}
