/*
 * Holds a single public string id and has no behaviour.
 */
using UnityEngine;

public class AmbientBackground : MonoBehaviour
{
    public string id;
}
