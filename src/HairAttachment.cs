using System;

/// <summary>
/// Front and back attachment names of one hair style; an empty name leaves the slot empty.
/// </summary>
[Serializable]
public struct HairAttachment
{
    public string frontHair;
    public string backHair;
}
