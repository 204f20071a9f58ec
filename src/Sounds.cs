/*
 * Asset holding lists of SFX, Music and ambient prefabs, each looked up by the object's name.
 */
using UnityEngine;
using System.Collections.Generic;

public class Sounds : ScriptableObject
{
    [SerializeField]
    private List<SFX>      sfxs = new List<SFX>();
    [SerializeField]
    private List<Music>    musics = new List<Music>();
    [SerializeField]
    private List<BaseAmbient> ambients = new List<BaseAmbient>();

    #region Get methods

    public SFX GetSFX(string name)
    {
        // A null name returns null. Otherwise the linear search returns the first entry whose name
        // matches exactly, or null when none does.
        if (name == null) return null;

        for (int i = 0; i < sfxs.Count; ++i)
        {
            if (sfxs[i].name == name)
                return sfxs[i];
        }

        return null;
    }
    public Music GetMusic(string name)
    {
        if (name == null) return null;

        for (int i = 0; i < musics.Count; ++i)
        {
            if (musics[i].name == name)
                return musics[i];
        }

        return null;
    }
    /// <summary>
    /// Follows the same first-match rule, so a later entry with a duplicate name is never returned.
    /// </summary>
    public BaseAmbient GetAmbient(string name)
    {
        if (name == null) return null;

        for (int i = 0; i < ambients.Count; ++i)
        {
            if (ambients[i].name == name)
                return ambients[i];
        }

        return null;
    }
    #endregion

}
