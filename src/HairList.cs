using System;

/// <summary>
/// The hair styles of one hair colour; SpineCharacter.hairs holds one list per HairColor.
/// </summary>
[Serializable]
public class HairList
{
    public HairAttachment[] hairs;
}
