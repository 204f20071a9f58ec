/*
 * Binds an attribute bar to an entity's HP or stamina. Register sets the starting percentage and
 * subscribes the bar to change events. Release waits 30% of the bar's fade delay, then
 * unsubscribes, reparents the bar under the game manager and returns it to the pool. Register must
 * come first so the same entity is unsubscribed.
 */
using UnityEngine;
using System.Collections;

public class FloatBar : MonoBehaviour
{
	private EntityManager.EntityInfo entityInfo;
	public AttributeFloatBar bar;

	public void Register(EntityManager.EntityInfo entityInfo)
	{
		this.entityInfo = entityInfo;
		switch(bar.attribute)
		{
			case CharAttribute.HP:
				bar.Percentage = entityInfo.HpPercentage;
                entityInfo.HpChanged += bar.OnChange;
				break;
			case CharAttribute.Stamina:
				bar.Percentage = entityInfo.StaminaPercentage;
                entityInfo.StaminaChanged += bar.OnChange;
				break;
		}
	}

    public void Release()
    {
		StartCoroutine(DoRelease());
    }

	IEnumerator DoRelease()
    {
        yield return new WaitForSeconds(bar.fadeDelay * 0.3f);
        switch (bar.attribute)
        {
            case CharAttribute.HP:
                entityInfo.HpChanged -= bar.OnChange;
                break;
            case CharAttribute.Stamina:
                entityInfo.StaminaChanged -= bar.OnChange;
                break;
        }

        transform.SetParent(GameManager.Instance.transform, false);
        GameManager.Instance.FloatBarPool = this;
    }
}
