/*
 * Exposes a list of GameObjects to the inspector; Awake has an empty body.
 */
using System.Collections.Generic;
using UnityEngine;


public class EnableOnDemo : MonoBehaviour
{
    public List<GameObject> toEnable;

    void Awake()
    {
    }
}
