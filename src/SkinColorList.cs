/// <summary>
/// Serializable pair linking a skin color to a Spine skin name, which the SpineSkin attribute lets
/// the inspector pick from the skeleton's skins.
/// </summary>
[System.Serializable]
public class SkinColorList {
    public SpineCharacter.SkinColor color;
    [Spine.Unity.SpineSkin()]
    public string skinName;
}
