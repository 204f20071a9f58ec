/*
 * Shows a floating damage number. It plays an animator state named after the hit type, drifts
 * upward for one second, then parks at the origin and hands itself back through GameManager's
 * DamagePopupPool.
 */
using System.Collections;
using TMPro;
using UnityEngine;


public class DamagePopup : MonoBehaviour
{
    TextMeshPro text;
    Animator animator;

    void Awake()
    {
        text = GetComponentInChildren<TextMeshPro>();
        animator = GetComponent<Animator>();
    }

    public void Init(Vector3 position, int damage, HitNumberType type)
    {
        // Stopping any earlier run lets a popup taken back from the pool restart from the
        // beginning.
        StopAllCoroutines();
        transform.position = position;
        text.text = damage.ToString();
        StartCoroutine(Animate(type));
    }

    IEnumerator Animate(HitNumberType type)
    {
        animator.enabled = true;
        animator.Play(type.ToString(), -1, 0f);

        float timer = 1f;
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            // Rises 1.2 world units per second, about 1.2 units over the one-second lifetime.
            transform.Translate(new Vector3(0f, Time.deltaTime * 1.2f));
            yield return null;
        }

        transform.position = Vector3.zero;
        animator.enabled = false;
        GameManager.Instance.DamagePopupPool = this;
    }
}
