using System;

/// <summary>
/// The facial hair attachments of one hair colour; SpineCharacter.facialHairs holds one per HairColor.
/// </summary>
[Serializable]
public class FacialHairList
{
    public string[] facialHairs;
}
