/*
 * Singleton boss health display, hidden in Awake. Register sets the name and starting percentage,
 * subscribes the bar to the boss's HpChanged, and fades in. Release unsubscribes and fades out
 * after one second.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class BossLifeBar : MonoBehaviour
{
    public static BossLifeBar Instance { get; private set; }
    public AttributeBar bar;
    public TextMeshProUGUI bossName;
    public CanvasGroup group;
    private EntityManager.EntityInfo entityInfo;

    private void Awake()
    {
        group.alpha = 0;
        Instance = this;
    }

    public void Register(EntityManager.EntityInfo entityInfo)
    {
        bossName.SetText(entityInfo.Entity.entityData.entityName);
        bar.Percentage = entityInfo.HpPercentage;
        this.entityInfo = entityInfo;
        entityInfo.HpChanged += bar.OnChange;
        StartCoroutine(Show(0f));
    }


    public void Release()
    {
        // Requires a prior Register; entityInfo is null otherwise.
        entityInfo.HpChanged -= bar.OnChange;
        entityInfo = null;
        StartCoroutine(Hide(1f));
    }

    IEnumerator Show(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Alpha rises by deltaTime per frame, so showing takes about one second. Hide mirrors
        // this.
        while (group.alpha < 1)
        {
            group.alpha += Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator Hide(float delay)
    {
        yield return new WaitForSeconds(delay);
        while (group.alpha > 0)
        {
            group.alpha -= Time.deltaTime;
            yield return null;
        }
    }
}
