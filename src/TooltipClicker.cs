/*
 * Holds only a language code and has no behaviour of its own.
 */
using UnityEngine;

public class TooltipClicker : MonoBehaviour
{
    public string langCode;
}
