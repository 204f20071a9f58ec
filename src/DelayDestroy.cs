/*
 * Destroys its GameObject destroyDelay seconds of scaled time after Start.
 */
using System.Collections;
using UnityEngine;


public class DelayDestroy : MonoBehaviour
{
    public float destroyDelay = 0.1f;

    void Start()
    {
        StartCoroutine(DoDestroy());
    }

    IEnumerator DoDestroy()
    {
        yield return new WaitForSeconds(destroyDelay);
        Destroy(gameObject);
    }
}
