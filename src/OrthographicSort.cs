/*
 * Makes the attached camera sort transparent objects orthographically, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OrthographicSort : MonoBehaviour
{
    void Start()
    {
        GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
    }
}
